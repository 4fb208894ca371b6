/*
 * Wraps a Civil 3D entity and reads Description and StyleName from it on each access. It also
 * supplies the factory that turns any Civil entity into the most specific proxy available.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Diagnostics.CodeAnalysis;
using Entity = Autodesk.Civil.DatabaseServices.Entity;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class CivilEntityProxy : EntityProxy, ICivilEntityProxy
    {
        public Entity BackingCivilEntity { get; }

        public string Description => this.BackingCivilEntity.Description;

        public string StyleName => this.BackingCivilEntity.StyleName;

        protected CivilEntityProxy(Entity civilEntity) : base(civilEntity)
        {
            this.BackingCivilEntity = civilEntity;
        }

        /// <summary>
        /// Returns null for null input. Alignment and Profile get their own proxies, and any other
        /// Civil entity gets this generic one. EntityProxy.ToProxy reaches this method after its
        /// own Civil cases miss.
        /// </summary>
        public static new ICivilEntityProxy ToProxy(Entity civilEntity)
        {
            if (civilEntity == null)
            {
                return null;
            }
            switch (civilEntity)
            {
                case Alignment alignment:
                    return new AlignmentProxy(alignment);
                case Profile profile:
                    return new ProfileProxy(profile);
                default:
                    return new CivilEntityProxy(civilEntity);
            }
        }

        public new Type GetType()
        {
            return this.BackingDBObject.GetType();
        }
    }
}
