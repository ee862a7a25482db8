namespace PlatformTools
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Плавное изменение значения указанного свойства заданного компонента.
    /// </summary>
    public sealed class SmoothEffect
    {
        /// <summary>
        /// Начальное значение свойства.
        /// </summary>
        private readonly object fromValue;
        /// <summary>
        /// Конечное значение свойства.
        /// </summary>
        private readonly object toValue;
        /// <summary>
        /// Свойство.
        /// </summary>
        private readonly PropertyInfo property;
        /// <summary>
        /// Таймер.
        /// </summary>
        private readonly Timer timer;
        /// <summary>
        /// Компонент/объект.
        /// </summary>
        private readonly object component;
        /// <summary>
        /// Инициализирует экземпляр свойствами эффекта.
        /// </summary>
        /// <param name="component">Компонент/объект.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="toValue">Конечное значение свойства.</param>
        /// <param name="speed">Скорость изменения.</param>
        /// <param name="onDone">Событие успешного окончания.</param>
        /// <param name="fromValue">По умолчанию начальное значение - текущее.</param>
        public SmoothEffect(object component, string propertyName, object toValue, object speed,
            Action onDone = null, object fromValue = null)
        {
            // Only fromValue may be omitted; null means start from the current property value.
            if (component == null || propertyName == null || toValue == null || speed == null)
            {
                throw new ArgumentNullException();
            }
            this.toValue = toValue;
            this.component = component;
            // Only public properties are found; a missing name is reported as
            // InvalidOperationException below.
            this.property = component.GetType().GetProperty(propertyName);
            if (this.property == null)
            {
                throw new InvalidOperationException("Property not found");
            }
            if (fromValue == null)
            {
                this.fromValue = this.property.GetValue(component, null);
            }
            else
            {
                this.fromValue = fromValue;
                // The given start value is written right away, before the type check below runs.
                this.property.SetValue(component, fromValue, null);
            }
            // All four types must be identical. For example, an int property needs int toValue and
            // int speed, and a double step would throw here. The dynamic arithmetic below relies
            // on this so that SetValue receives the property's own type.
            if (this.property.PropertyType != toValue.GetType()
                || this.property.PropertyType != this.fromValue.GetType()
                || toValue.GetType() != speed.GetType())
            {
                throw new InvalidOperationException("Different types");
            }

            timer = new Timer();
            // Tick is raised through the message loop of the creating thread, so the property is
            // changed on that thread.
            timer.Interval = 10;
            timer.Tick += (s, e) =>
            {
                dynamic step = speed;
                dynamic to = toValue;
                dynamic now = property.GetValue(component, null);
                // When the remaining distance is less than one step, the value snaps to the target
                // and the effect stops. For example, from 0 to 10 with step 3 it goes 3, 6, 9,
                // then 10.
                if (Math.Abs(now - to) < step)
                {
                    property.SetValue(component, toValue, null);
                    timer.Enabled = false;
                    if (onDone != null)
                        onDone();
                    return;
                }
                // Moves one step toward the target per tick, in either direction. Small integer
                // types add up to int, so the sum goes back to the property's type.
                now += (now < to) ? step : -step;
                property.SetValue(component, Convert.ChangeType(now, property.PropertyType), null);
            };
            timer.Enabled = true;
        }
        /// <summary>
        /// Готовность эффекта.
        /// </summary>
        public bool Completed
        {
            get
            {
                return !timer.Enabled;
            }
        }
        /// <summary>
        /// Искусственное завершение эффекта.
        /// </summary>
        /// <param name="returnToInitial">Вернуться к начальному значению свойства.</param>
        /// <returns><c>true</c> Если эффект не был завершен ранее.</returns>
        public bool Cancel(bool returnToInitial = false)
        {
            // Returns false if the effect already finished or was cancelled.
            if (!timer.Enabled)
            {
                return false;
            }
            timer.Enabled = false;
            // Stopping this way never calls onDone.
            property.SetValue(component, returnToInitial ? fromValue : toValue, null);
            return true;
        }
    }
}
