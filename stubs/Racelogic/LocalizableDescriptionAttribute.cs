// Stand-in for the maker's library: only the members that the program calls.
using System;
using System.ComponentModel;
using System.Resources;

namespace Racelogic.Core
{
    /// <summary>
    /// A description whose text is the resource string of its key, read from the resources named
    /// by resourceType.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string key;
        private readonly Type resourceType;

        public LocalizableDescriptionAttribute(string key, Type resourceType)
        {
            this.key = key;
            this.resourceType = resourceType;
        }

        public override string Description => new ResourceManager(resourceType).GetString(key);
    }
}
