/*
 * Holds a Quadri task together with a feature set. The constructor stores both references as
 * given, without checks, and neither can be replaced afterwards.
 */
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect.Converters
{
    public class ConverterInfor
    {
        public IQuadriTask QuadriTask { get; }
        public FeatureSet ObjectSet { get; }

        public ConverterInfor(IQuadriTask quadriTask, FeatureSet features):base()
        {
            ObjectSet = features;
            QuadriTask = quadriTask;
        }
    }
}
