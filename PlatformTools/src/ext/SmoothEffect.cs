/*
 * Animates a property of any object toward a target value, found by reflection and driven by a
 * Windows Forms timer that ticks every 10 ms. Each tick moves the value one fixed step toward the
 * target. Once it is within one step, the property is set exactly to the target, the timer stops
 * and onDone runs. Completed reads the timer state, and Cancel stops it early and leaves the
 * property at the start or end value.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace PlatformTools.ext
{
    public sealed class SmoothEffect
    {
        private readonly Timer timer;
        private readonly object component;
        private readonly object fromValue;
        private readonly object toValue;
        private readonly PropertyInfo property;

        public SmoothEffect(object component, string propertyName, object toValue, object speed, Action onDone = null, object fromValue = null)
        {
            if (component == null || propertyName == null || toValue == null || speed == null) throw new ArgumentNullException();
            this.toValue = toValue;
            this.component = component;

            // init effect
            property = component.GetType().GetProperty(propertyName);
            if (property == null) throw new InvalidOperationException("Property not found");
            // Without fromValue the animation starts from the property's current value; with it,
            // the property jumps to fromValue before the first tick.
            if (fromValue == null) this.fromValue = property.GetValue(component, null);
            else
            {
                this.fromValue = fromValue;
                property.SetValue(component, fromValue, null);
            }

            // All types must match exactly: an int property needs an int toValue, an int speed and
            // an int start value, otherwise this throws before the timer is created.
            if (property.PropertyType != toValue.GetType() || property.PropertyType != this.fromValue.GetType() || toValue.GetType() != speed.GetType()) throw new InvalidOperationException("Different types");

            // go
            timer = new Timer();
            timer.Interval = 10;
            timer.Tick += (s, e) =>
            {
                // get current value
                dynamic step = speed;

                dynamic target = toValue;

                dynamic current = property.GetValue(component, null);

                // Example: current 0, target 25, step 10 gives 10, then 20; then |20 - 25| = 5 <
                // 10, so it snaps to 25 and stops. The dynamic arithmetic is resolved at run time
                // from the property's type.
                if (Math.Abs(current - target) < step)
                {
                    property.SetValue(component, toValue, null);
                    timer.Enabled = false;
                    if (onDone != null) onDone();
                }
                else
                {
                    // set speed
                    if (!(current < target)) step = -step;

                    // process effect; the sum of two small integers is an int, so it goes back to
                    // the property's type
                    current += step;

                    property.SetValue(component, Convert.ChangeType(current, property.PropertyType), null);
                }
            };
            timer.Enabled = true;
        }

        public bool Completed
        {
            get { return !timer.Enabled; }
        }

        public bool Cancel(bool returnToInitial = false)
        {
            // Returns false, leaving the property unchanged, when the effect already finished or
            // was cancelled.
            if (!timer.Enabled) return false;

            timer.Enabled = false; property.SetValue(component, returnToInitial ? fromValue : toValue, null);

            return true;
        }
    }
}
