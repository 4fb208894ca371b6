/*
 * Holds one drawing object's proxy id, name and .NET type, plus a flag for data-shortcut objects.
 * ToString returns the name, so list controls show it.
 */
using Civil3DConnect.Proxies;
using System;

namespace Civil3DConnect
{
    public class Civil3DObject
    {
        /// <summary>
        /// The initializer value true never survives construction: the only constructor always
        /// overwrites it with its argument, which defaults to false.
        /// </summary>
        public bool IsShortcutData { get; } = true;
        
        public Civil3DObject(IObjectIdProxy id, string name, Type type, bool isShortcutData = false)
        {
            this.Id = id;
            this.Name = name;
            this.ObjectType = type;
            this.IsShortcutData = isShortcutData;
        }

        public IObjectIdProxy Id { get; }

        public string Name { get; }

        public Type ObjectType { get; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
