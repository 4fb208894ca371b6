/*
 * A drawing document with its database, plus the decimal count, number format and format provider
 * it uses for each unit type. LockDocument returns an IDisposable, so hold the lock in a using
 * block.
 */
using System;

namespace Civil3DConnect.Proxies
{
    public interface IDocumentProxy
    {
        IDatabaseProxy Database { get; }
        IDisposable LockDocument();
        int GetNumberOfDecimal(CivilUnitType unitType);
        string GetNumberFormat(CivilUnitType unitType);
        IFormatProvider GetFormatProvider(CivilUnitType unitType);
        object ImplementedDocument { get; }
    }
}
