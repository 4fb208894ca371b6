/*
 * Tests two connector helpers on the fresh model that QuadriFixture sets up: the equality,
 * ordering, cloning and text of QuadriTask, and the feature flags that QuadriVersionProvider
 * derives from the main application version.
 */
using System;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.NDAPI;
using Xunit;

namespace Novapoint.Service.TaskConnector.Tests
{
  public class ConnectorCommonTests : QuadriFixture
  {
    [Fact]
    public void QuadriTasksAreEqualAndOrderedByGuid()
    {
      GeneralDesignTask road = DesignTask("Road");
      // first and second wrap the same task under different paths, and the assertion treats them
      // as equal with CompareTo 0, so the path plays no part in equality or order.
      QuadriTask first = new QuadriTask(TaskConnectionManager.GetTaskByGUID(road.GUID), "/Road");
      QuadriTask second = new QuadriTask(TaskConnectionManager.GetTaskByGUID(road.GUID), "/Other");
      QuadriTask other = new QuadriTask(DesignTask("Side"), "/Side");
      Assert.True(first.Equals(second) && first.CompareTo(second) == 0 && first.Equals(first.Clone()));
      Assert.False(first.Equals(other) || first.Equals(null) || first.CompareTo(other) == 0);
      // Two wrappers with no task are equal whatever their paths.
      Assert.Equal(new QuadriTask(null, "/"), new QuadriTask(null, "/A"));
      // ToString starts with the task name, and a wrapper without a task prints "-".
      Assert.Equal(("Road", "-"), (first.ToString().Split(' ')[0], new QuadriTask(null, "/").ToString()));
    }

    /// <summary>
    /// The rows mark the boundaries. On major 24, task folders need build 34676 (34675 lacks them),
    /// and the extended design curve holds at 34675 but not at 34614. Major 22 and 21.0.30377 count
    /// as Quadri 2020 or earlier while 21.0.30378 does not, and major 26 has both features.
    /// </summary>
    [Theory]
    [InlineData(24, 34676, true, true, false)]
    [InlineData(24, 34675, false, true, false)]
    [InlineData(24, 34614, false, false, false)]
    [InlineData(22, 40000, false, false, true)]
    [InlineData(21, 30377, false, false, true)]
    [InlineData(21, 30378, false, false, false)]
    [InlineData(26, 1, true, true, false)]
    public void SupportFollowsQuadrisVersion(int major, int build, bool folders, bool extendedCurve, bool quadri2020)
    {
      DCM_NDAPI.Instance.MainApplicationVersion = new Version(major, 0, build, 0);
      QuadriVersionProvider provider = new QuadriVersionProvider();
      Assert.Equal((folders, extendedCurve, quadri2020), (provider.SupportsTaskFolders(), provider.SupportsExtendedDesignCurve(), provider.IsQuadri2020OrPrevious()));
      Assert.Equal(" Quadri version: " + major + ".0." + build + ".0 API version: 1.0.0.0", provider.Version());
    }

    [Fact]
    public void AnUnknownVersionCountsAsSupported()
    {
      // Only the connector version and the check flag are set; MainApplicationVersion keeps its
      // reset value, and the provider reports major 0 with both features supported.
      DCM_NDAPI.Instance.TaskConnectorVersion = new Version(9, 0);
      TaskConnectionManager.VersionNumberCheckFlag(true);
      QuadriVersionProvider provider = new QuadriVersionProvider();
      Assert.Equal((0, true, true), (provider.QuadriMainApplicationVersion().Major, provider.SupportsTaskFolders(), provider.SupportsExtendedDesignCurve()));
    }
  }
}
