/*
 * Sends a list of features, each with its own list of locational attributes, for the receiver to
 * apply. Encode writes the feature count, then for each feature its FeatureId, a count and each
 * attribute's own encoding. Decode reads the same nesting back and rebuilds attributes through
 * LocationalAttributeBase.CreateFromStream. The result holds only an error code, and the command
 * itself does not write or read it.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.LocationalAttributes;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class SetLocationalAttributesCommand : NovapointCommandBase
    {
        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            // Checking up front makes the failure name the argument instead of surfacing as a
            // NullReferenceException inside the call.
            if (invokerStrategy == null)
            {
                throw new ArgumentNullException(nameof(invokerStrategy));
            }

            invokerStrategy.Invoke(this);
        }

        public List<Tuple<FeatureId, List<LocationalAttributeBase>>> LocationalAttributes { get; set; } = new List<Tuple<FeatureId, List<LocationalAttributeBase>>>();

        public override ICommandResult Result { get; } = new SetLocationalAttributesCommandResult();

        public override CommandIds CommandId => CommandIds.SET_LOCATIONAL_ATTRIBUTES_COMMAND;

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);

            stream.Write(LocationalAttributes.Count);
            foreach (var locationalAttribute in LocationalAttributes)
            {
                locationalAttribute.Item1.Encode(stream);

                stream.Write(locationalAttribute.Item2.Count);
                foreach (var linearMeasurMethod in locationalAttribute.Item2)
                {
                    linearMeasurMethod.Encode(stream);
                }
            }
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);

            stream.Read(out int locationalAttributesCount);
            // Clearing first makes decoding replace any earlier contents rather than append to
            // them.
            LocationalAttributes.Clear();

            for (int i = 0; i < locationalAttributesCount; i++)
            {
                FeatureId featureId = new FeatureId();
                featureId.Decode(stream);

                stream.Read(out int locationalAttributesPerFeatureCount);
                List<LocationalAttributeBase> locationalAttributesPerFeature = new List<LocationalAttributeBase>();
                for (int j = 0; j < locationalAttributesPerFeatureCount; j++)
                {
                    var locationalAttribut = LocationalAttributeBase.CreateFromStream(stream);
                    // Attributes the factory returns as null are skipped, so a decoded feature can
                    // hold fewer attributes than the count read from the stream.
                    if (locationalAttribut != null)
                    {
                        locationalAttributesPerFeature.Add(locationalAttribut);
                    }
                }
                LocationalAttributes.Add(new Tuple<FeatureId, List<LocationalAttributeBase>>(featureId, locationalAttributesPerFeature));
            }
        }
    }
}
