using System;
using System.Reflection;
using System.Windows.Forms;

namespace PlatformTools
{
	/// <summary>
	/// Provides functionality for visual effect with the factor of frames
	/// </summary>
	public sealed class SmoothEffect
	{
		#region Constructors and Destructors

		/// <summary>
		/// Constructs the SmoothEffect effect with the specified parameters
		/// </summary>
		/// <param name="component">A component to be created the effect for</param>
		/// <param name="propertyName">A property of the component for the effect</param>
		/// <param name="toValue">A value of the destination</param>
		/// <param name="speed">A speed of the effect per one frame</param>
		/// <param name="onDone">HANDLE OF EVENT TO THE END EVENT OF EFFECT</param>
		/// <param name="fromValue">A value of the begin of the effect (if it is null, value of property will be used</param>
		/// <exception cref="ArgumentNullException">Component, Property or speed is Null</exception>
		public SmoothEffect(object component, string propertyName, object toValue, object speed, Action onDone = null, object fromValue = null)
		{
			if (component == null || propertyName == null || toValue == null || speed == null) throw new ArgumentNullException();
			this.component = component;
			this.property = component.GetType().GetProperty(propertyName);
			if (this.property == null) throw new InvalidOperationException("Property not found");

			if (fromValue == null)
				this.from_value = property.GetValue(component, null);
			else
			{
				this.from_value = fromValue;
				property.SetValue(component, fromValue, null);
			}


			if (property.PropertyType !=  toValue.GetType() || property.PropertyType != from_value.GetType() || toValue.GetType() != speed.GetType()) throw new InvalidOperationException("Different types");

			timer = new Timer(); 
			timer.Interval = 10; 
			timer.Tick += (s, e) => 
			{ 
				dynamic step = speed; 
				dynamic to = toValue; 
				dynamic curVal = this.property.GetValue(component, null); 
				if (Math.Abs(curVal - to) < step) 
				{ 
					this.property.SetValue(component, toValue, null); 
					this.timer.Enabled = false; 
					if (onDone != null) onDone(); 
				} 
				else 
				{ 
					curVal += curVal < to ? step : -step; 
					this.property.SetValue(component, Convert.ChangeType(curVal, this.property.PropertyType), null); 
				} 
			}; 
			timer.Enabled = true;
		}
		#endregion

		#region Fields
		private readonly Timer timer;
		private readonly object component;
		private readonly object from_value;
		private readonly PropertyInfo property;
		#endregion

		#region Properties and Indexers

		/// <summary>
		/// True if effect is complete; false otherwise
		/// </summary>
		public bool Completed { get { return !timer.Enabled; } }
		#endregion

		#region Methods and Operators

		/// <summary>
		/// Cancels the effect (if effect is not completed)
		/// </summary>
		/// <param name="returnToInitial">Able to return to initial value</param>
		/// <returns>true is effect is interrupted; false otherwise</returns>
		public bool Cancel(bool returnToInitial = false)
		{
			if (!timer.Enabled) return false;
			this.timer.Enabled = false;
			if (returnToInitial) this.property.SetValue(this.component, from_value, null);
			return true;
		}
		#endregion
	}
}
