/*
 * Maps keys to converter types with Register, builds a converter of reference type TTo from a key
 * with Create, and clears every mapping with ResetRegistrations.
 */
using SystemType = System.Type;

namespace Civil3DConnect.Converters
{
    public interface IConverterFactory<TFrom,TTo> where TTo : class
    {
        void Register(TFrom featureTypeId, SystemType converterType);
        TTo Create(TFrom key);
        void ResetRegistrations();
    }

}
