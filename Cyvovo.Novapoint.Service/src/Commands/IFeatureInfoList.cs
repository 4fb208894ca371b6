/*
 * Adds to a command result a settable list of GetFeatureCommandResult.FeatureInfo records.
 */
using System.Collections.Generic;

using Cyvovo.Novapoint.Service.Geometry;

namespace Cyvovo.Novapoint.Service.Commands
{
    public interface IFeatureInfoList : ICommandResult
    {
        List<GetFeatureCommandResult.FeatureInfo> FeatureInfoList { get; set; }
    }
}
