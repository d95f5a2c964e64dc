using System.Threading;
using System.Threading.Tasks;

namespace Solo.Connector1C.Client
{
    /// <summary>
    /// Contract only; T is the caller's model for organization details, and must be a reference
    /// type per the class constraint.
    /// </summary>
    public interface IConnector1COrganizationClient
    {
        /// <summary>
        /// Получить описание организации в виде соответствующей модели.<br/>
        /// Взаимодействие осуществляется через сервис "1С:Предприятие.Коннектор"
        /// </summary>
        Task<T> GetOrganization<T>(CancellationToken ct)
            where T : class;
    }
}
