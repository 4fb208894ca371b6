/*
 * Wraps one drawing object for export: the proxy it came from, its converted geometry, its name,
 * code and layer, and the text fields read from the proxy. The first constructor takes
 * `Description` and `Style` from the entity; the second, for station equations, stores only name,
 * geometry and layer. `NameSpace`, `FeatureId` and `Code` stay settable, and `ListAttribute` is
 * filled after construction.
 */
using System.Collections.Generic;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Entities
{
    public class C3DObject
    {

        public C3DObject(
            IEntityProxy ent,
            Cyvovo.Novapoint.Service.Geometry.Geometry data,
            string name,
            string code, string layer)
        {
            Code = code;
            Name = name;
            Layer = layer;
            Entity = ent;
            Data = data;
            // The first matching case wins, so an entity that is both a civil entity and a COGO
            // point takes the civil branch. Any other entity kind keeps empty `Description` and
            // `Style`.
            switch (ent)
            {
                case ICivilEntityProxy civilEnt:
                    Description = civilEnt.Description;
                    Style = civilEnt.StyleName;
                    break;
                // COGO points give their full description and no style, so `Style` stays empty.
                case ICogoPointProxy cogoPoint:
                    Description = cogoPoint.FullDescription;
                    break;
            }
            
        }

        public C3DObject(
            IStationEquationProxy staE,
            Cyvovo.Novapoint.Service.Geometry.Geometry data,
            string name,
            string layer)
        {
            // `Entity` and `Code` are left null here, and `Description` and `Style` keep their
            // empty defaults.
            Name = name;
            Data = data;
            Layer = layer;
        }

        public IEntityProxy Entity { get; }
        
        public string Layer { get; }
        
        public string Name { get; }
        
        public Cyvovo.Novapoint.Service.Geometry.Geometry Data { get; }

        public string Description { get; } = string.Empty;

        public string Style { get; } = string.Empty;

        public string NameSpace { get; set; } = string.Empty;

        public string FeatureId { get; set; } = string.Empty;

        public List<KeyValuePair<string, string>> ListAttribute { get; } = new List<KeyValuePair<string, string>>();

        public string Code { get; set; }
    }
}
