/*
 * Reads the running Quadri application and API versions from TaskConnectionManager and derives
 * feature checks and a display string from them. Each check re-reads the version through
 * QuadriMainApplicationVersion, which keeps an empty Version (Major 0, Build -1) if the call
 * throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Novapoint.Service.TaskConnector;

namespace Brimeto.Quadri.ConnectorCommon.Quadri{
  [ExcludeFromCodeCoverage]
  public class QuadriVersionProvider : IQuadriVersionProvider {
    public Version QuadriMainApplicationVersion() {
      Version version = new Version();
      try{
        TaskConnectionManager.VersionNumber(out version, out _);
      }
      catch(Exception){
      } 
      return version;
    }

    public bool IsQuadri2020OrPrevious() {
      Version backingVersion = QuadriMainApplicationVersion();
      // Major 22 always counts; lower majors count only below build 30378, e.g. 21.0.30000 is
      // true, as is the fallback with Build -1.
      return backingVersion.Major == 22 || (backingVersion.Major <=22 && backingVersion.Build < 30378);
    }

    public bool SupportsExtendedDesignCurve() {
      // Majors above 24 are true; 24 needs build 34615 or later; lower majors are false except
      // Major 0, the fallback.
      if (QuadriMainApplicationVersion().Major <= 24)
        return !(QuadriMainApplicationVersion().Major != 24 || QuadriMainApplicationVersion().Build < 34615) || QuadriMainApplicationVersion().Major == 0;
      return true;
    }

    public bool SupportsTaskFolders() {
      if (QuadriMainApplicationVersion().Major <= 24) {
        // Same rule as the design curve check, but a major-24 build must exceed 34675.
        return !(QuadriMainApplicationVersion().Major != 24 || QuadriMainApplicationVersion().Build <= 34675) || QuadriMainApplicationVersion().Major == 0;
      }
      return true;
    }

    public string Version() {
      Version quadriApplicationVersion = new Version();
      Version apiVersion = new Version();
      try {
        TaskConnectionManager.VersionNumber(out quadriApplicationVersion, out apiVersion);
      }
      catch(Exception) {
      }
      return " Quadri version: " + quadriApplicationVersion?.ToString() + " API version: " + apiVersion?.ToString();
    }
  }
}
