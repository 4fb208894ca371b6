using System;

namespace Brimeto.Quadri.ConnectorCommon.Quadri{
  /// <summary>
  /// An unknown version reads as major 0. The Supports checks treat that as supported.
  /// </summary>
  public interface IQuadriVersionProvider {
    /// <returns>Quadri's main application version</returns>
    Version QuadriMainApplicationVersion();

    /// <returns>Quadri backed application version info formatted</returns>
    string Version();

    /// <returns>Wheter or not extended design curve, or curve in circle is supported by the Quadra version</returns>
    bool SupportsExtendedDesignCurve();

    /// <returns>Wheter or not task folders, or child task folders are supported by the Quadra version</returns>
    bool SupportsTaskFolders();

    /// <returns>Wheter or not the connector is running the Quadri API from 2019 to 2020</returns>
    bool IsQuadri2020OrPrevious();
  }
}
