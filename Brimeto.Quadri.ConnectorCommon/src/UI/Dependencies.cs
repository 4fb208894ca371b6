/*
 * The service list this library hands to its host: each entry pairs an interface with the class
 * that implements it and a lifetime, and the host reads List to register them all in its own
 * container.
 */
using System;
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon.UI.Utilities;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// The lifetime the host is asked to give a registration; nothing in these types acts on it.
  /// </summary>
  public enum RegistrationType {
    InstancePerScope,
    InstancePerDependency,
    SingleInstance
  }

  public class Registration {
    public RegistrationType RegType { get; set; }
    public Type ImplType { get; set; }
    public Type AbstractType { get; set; }
  }

  /// <summary>
  /// The services of this library, for the host to register in its container.
  /// A SingleInstance type is built by the host with its public parameterless constructor.
  /// </summary>
  public class Dependencies {
    /// <summary>
    /// Five entries are marked per dependency; WindowsUtilities is the only one marked single
    /// instance. The array is built once for each Dependencies object, so its contents and order
    /// stay fixed.
    /// </summary>
    public IEnumerable<Registration> List { get; } = new[] {
      new Registration { RegType = RegistrationType.InstancePerDependency, ImplType = typeof(CreateTaskWindow), AbstractType = typeof(ICreateTaskForm) },
      new Registration { RegType = RegistrationType.InstancePerDependency, ImplType = typeof(SelectTaskWindow), AbstractType = typeof(ISelectTaskForm) },
      new Registration { RegType = RegistrationType.InstancePerDependency, ImplType = typeof(SummaryWindow), AbstractType = typeof(ISummaryForm) },
      new Registration { RegType = RegistrationType.InstancePerDependency, ImplType = typeof(Progress), AbstractType = typeof(IProgress) },
      new Registration { RegType = RegistrationType.InstancePerDependency, ImplType = typeof(ProgressWindow), AbstractType = typeof(IProgressForm) },
      new Registration { RegType = RegistrationType.SingleInstance, ImplType = typeof(WindowsUtilities), AbstractType = typeof(IWindowsUtilities) }
    };
  }
}
