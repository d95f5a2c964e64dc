/*
 * Builds a repeatable Guid for a planned vacation from the organization, contract, vacation type
 * and start date by MD5-hashing a fixed text key.
 */
using System;
using System.Globalization;
using System.Text;

namespace Solo.Connector1C.Client
{
    public static class PlannedVacationIdentity
    {
        public static Guid CreateCatalogId(
            Guid organization,
            Guid contract,
            Guid type,
            DateTime start)
        {
            // Invariant culture and the yyyy-MM-dd format make the key independent of locale and
            // drop the time of day, so any time on the same day gives the same id.
            var material = string.Format(
                CultureInfo.InvariantCulture,
                "planned-vacation|{0:D}|{1:D}|{2:D}|{3:yyyy-MM-dd}",
                organization,
                contract,
                type,
                start);
            using var md5 = System.Security.Cryptography.MD5.Create();
            // BitConverter.ToString yields hex pairs separated by hyphens. Removing the hyphens
            // leaves 32 hex digits, which Guid.Parse reads as the unhyphenated form.
            return Guid.Parse(BitConverter.ToString(
                    md5.ComputeHash(Encoding.UTF8.GetBytes(material)))
                .Replace("-", string.Empty));
        }
    }
}
