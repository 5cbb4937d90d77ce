using System;
using System.Linq;

namespace QuasaRia.Core.Reports.Plugins
{
    /// <summary>
    /// The priority of a plugin if multiple plugins have precedence over the same event.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginPriorityAttribute : Attribute
    {
        /// <summary>
        /// The priority of a plugin.  A plugin's priority is determined by the smallest plugin priority number.
        /// </summary>
        public double Priority { get; private set; }

        /// <summary>
        /// The priority of a plugin with the given priority number.
        /// </summary>
        /// <param name="priority">The priority of the plugin.</param>
        public PluginPriorityAttribute(double priority) => Priority = priority;

        /// <summary>
        /// Gets the priority of a plugin with the priority specified in the <see cref="PluginPriorityAttribute"/>, otherwise positive infinity.
        /// </summary>
        /// <param name="type">Type of the plugin for which to get the priority.</param>
        /// <returns>The priority of a plugin with the priority specified in the <see cref="PluginPriorityAttribute"/>, otherwise positive infinity.</returns>
        public static double PluginPriority(Type type)
        {
            double priority = double.PositiveInfinity;
            // Inherited attributes are included and the smallest number wins; for example 5 on a
            // base class and 2 on the subclass gives 2.
            foreach (var priorityAttribute in type.GetCustomAttributes(typeof(PluginPriorityAttribute), true).OfType<PluginPriorityAttribute>())
                priority = Math.Min(priority, priorityAttribute.Priority);

            return priority;
        }
    }
}
