/*
 * Marks a field or property with the name of the GameObject it maps to.
 */
using System;
using System.Runtime.CompilerServices;

namespace LorbeRel
{
    [AttributeUsage(
        AttributeTargets.Property |
        AttributeTargets.Field,
        Inherited = false)]
    public sealed class ComponentMappingAttribute : Attribute
    {
        public string GameObjectName = "";
        /// <summary>
        /// CallerMemberName fills in the decorated member's own name when no name is passed.
        /// </summary>
        public ComponentMappingAttribute([CallerMemberName]string CallerName = null)
        {
            GameObjectName = CallerName;
        }
    }
}
