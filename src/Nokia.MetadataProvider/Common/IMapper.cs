/*
 * Converts a T1 into a T2, synchronously or asynchronously, with helpers that parse date, unsigned
 * integer and double text.
 */
namespace Nokia.MetadataProvider.Common
{
    using System;
    using System.Threading.Tasks;

    internal interface IMapper<T1, T2>
    {
        T2 Map(T1 source);

        Task<T2> MapAsync(T1 source);

        DateTime ParseDateTime(string dateTimeStr);
        uint ParseUInt(string uintStr);
        double ParseDouble(string doubleStr);
        double? ParseNullableDouble(string doubleStr);
    }
}
