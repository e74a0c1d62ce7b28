/*
 * Gives domain objects change notification. RaisePropertyChanged(string) checks by reflection that
 * a public property with that name exists, then raises PropertyChanged. Called with no argument,
 * the compiler passes the name of the calling property, so a setter raises for itself however the
 * JIT inlines it. DEBUG is defined for this file, so the Conditional check inside
 * RaisePropertyChanged(string) is always compiled in, and a wrong name throws ArgumentException.
 * The event field is not serialized, so subscribers do not travel with a serialized object.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Threading;

namespace MassPlanner.Domain.Base
{

	/// <summary>
	/// A MVVM implementation of INotifyPropertyChanged.  Just subclass from this class
	/// and call RaisePropertyChanged(PropNameString).
	/// </summary>
	[Serializable]
	public class PropertyNotifier : INotifyPropertyChanged
	{
		/// <summary>
		/// Raised when a property is changed on this object.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Verifies that a public property with the given name exists on this object.
		/// </summary>
		/// <param name="propertyName">Name of the property to verify.</param>
		[Conditional("DEBUG"), DebuggerStepThrough]
		public void VerifyPropertyName(String propertyName)
		{
			Type t = GetType();
			// GetProperty looks for a public property by exact, case-sensitive name, so a
			// misspelled or non-public name makes this throw.
			var info = t.GetProperty(propertyName);
			if (info == null)
				throw new ArgumentException("Property not found", propertyName);
		}

		/// <summary>
		/// Raises the PropertyChanged event for current property
		/// </summary>
		/// <param name="propertyName">Name of the property that changed; left out, the calling property.</param>
		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Verify that the property name matches a real, public, instance property on this object.
			VerifyPropertyName(propertyName);

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public static Random rnd=new Random();
	}

}
