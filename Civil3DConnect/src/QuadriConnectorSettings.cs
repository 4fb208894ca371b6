/*
 * Holds user choices that export copies onto each converter: the life-cycle state and conversion
 * flags, with Clone producing a separate copy of every stored value.
 */
using System;

namespace Civil3DConnect;

public class QuadriConnectorSettings : ICloneable
{
    public enum LifeCycleState
    {
        Proposed,
        Existing
    }

    public bool ExplodeCogoPointGroup { get; set; }

    public bool ImportAllPipeAndStructureAsSolid { get; set; }

    public bool LaunchConversionRuleEditor { get; set; }

    public LifeCycleState State { get; set; }

    /// <summary>
    /// Setting either phase flag to false does nothing; only true changes State, so the two flags
    /// behave like a radio pair over one stored value.
    /// </summary>
    public bool IsFeaturePhaseProposed { get => State == LifeCycleState.Proposed; set { if (value) State = LifeCycleState.Proposed; } }

    public bool IsFeaturePhaseExisting { get => State == LifeCycleState.Existing; set { if (value) State = LifeCycleState.Existing; } }

    public bool RemoveDataShortcutObjects  { get; set; }
    public object Clone()
    {
        return new QuadriConnectorSettings()
        {
            ExplodeCogoPointGroup = ExplodeCogoPointGroup,
            ImportAllPipeAndStructureAsSolid = ImportAllPipeAndStructureAsSolid,
            LaunchConversionRuleEditor = LaunchConversionRuleEditor,
            State = State,
            RemoveDataShortcutObjects = RemoveDataShortcutObjects
        };
    }
}
