/*
 * Stores four comparison values, for length, coordinate, height and default length, plus an error
 * code, and moves them across a BinaryStream in a fixed order. Encode writes the four doubles
 * followed by the Int32 error code. Decode reads them straight into the backing fields in the same
 * order, and the properties expose those fields.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class GetCompareThresholdValuesCommandResult : ICommandResult
    {
      /// <summary>
      /// -1 marks a value that has not been filled in by a handler or by Decode.
      /// </summary>
      private double m_compareLengthThreshold = -1;
      private double m_compareCoordinateThreshold = -1;
      private double m_compareHeightThreshold =  -1;
      private double m_compareDefaultLength = -1;
      private Int32 m_ErrorCode = -1;

      #region Constructor / Destructor

      /// <summary>
      /// The field initializer sets the error code to -1, but the constructor then sets it to 0, so
      /// a freshly created result reports success.
      /// </summary>
      public GetCompareThresholdValuesCommandResult()
      {
        // ErrorCode == 0: OK
        // ErrorCode != 0: Error
        m_ErrorCode = 0;
      }

      #endregion

      /// <summary>
      /// The order is length, coordinate, height, default length, error code; Decode depends on
      /// this exact sequence.
      /// </summary>
      public void Encode(BinaryStream stream)
      {
        stream.Write(m_compareLengthThreshold);
        stream.Write(m_compareCoordinateThreshold);
        stream.Write(m_compareHeightThreshold);
        stream.Write(m_compareDefaultLength);
        stream.Write(m_ErrorCode);
      }

      /// <summary>
      /// Reading with out directly into the fields overwrites every value, including the error
      /// code.
      /// </summary>
      public void Decode(BinaryStream stream)
      {
        stream.Read(out m_compareLengthThreshold);
        stream.Read(out m_compareCoordinateThreshold);
        stream.Read(out m_compareHeightThreshold);
        stream.Read(out m_compareDefaultLength);
        stream.Read(out m_ErrorCode);
      }

      public double CompareLengthThreshold
      {
        get { return m_compareLengthThreshold; }
        set { m_compareLengthThreshold = value; }
      }

      public double CompareCoordinateThreshold
      {
        get { return m_compareCoordinateThreshold; }
        set { m_compareCoordinateThreshold = value; }
      }

      public double CompareHeightThreshold
      {
        get { return m_compareHeightThreshold; }
        set { m_compareHeightThreshold = value; }
      }

      public double CompareDefaultLength
      {
        get { return m_compareDefaultLength; }
        set { m_compareDefaultLength = value; }
      }

      public Int32 ErrorCode
      {
        get { return m_ErrorCode; }
        set { m_ErrorCode = value; }
      }
    }
}
