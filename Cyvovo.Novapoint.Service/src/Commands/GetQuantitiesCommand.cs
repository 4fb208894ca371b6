/*
 * Defines the quantity calculation methods and the records that hold volume, area and length per
 * feature, grouped into lists that each span a from–to range.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public enum QuantiyCalMethod
	{
		GEOMETRY_T,
		SECTION_BASE_T
	}; 

	public struct QuantityValue
	{
		public double volume;
		public double area;
		public double length;

		public string featureId;
	}

	public struct QuantityValueList
	{
		public double from;
		public double to;

		/// <summary>
		/// Null until assigned, as with any reference field in a default struct.
		/// </summary>
		public List<QuantityValue> quantityValues;
	}
}
