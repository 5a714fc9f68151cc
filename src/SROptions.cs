/*
 * Holds one shared options object for the SRDebugger options panel and registers it with the
 * internal options registry after the first scene loads. A property change is announced through
 * two events: a custom delegate that receives the property name, and the standard
 * INotifyPropertyChanged event, which is stored in a private event and wired through explicit
 * interface accessors. The nested attribute classes re-expose SRDebugger and System.ComponentModel
 * attributes under this class's name, so option members can be tagged with them.
 */
using System;
using SRDebugger;
using SRDebugger.Internal;
using SRF.Service;
using UnityEngine;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

	public delegate void SROptionsPropertyChanged(object sender, string propertyName);

	/// <summary>
	/// Options container for SRDebugger option panel.
	/// </summary>
	public class SROptions : System.ComponentModel.INotifyPropertyChanged
	{
		private static readonly SROptions _current = new SROptions();

		public static SROptions Current
		{
			get { return _current; }
		}

		/// <summary>
		/// Runs automatically after the first scene load, when the service manager is asked for the
		/// registry and given Current.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		public static void OnStartup()
		{
			var registry = SRServiceManager.GetService<InternalOptionsRegistry>();
			registry.AddOptionContainer(Current);
		}

		public event SROptionsPropertyChanged PropertyChanged;

		/// <summary>
		/// Raises the custom event first and the interface event second; each one is skipped when
		/// it has no subscribers.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, propertyName);
			}

			if (InterfacePropertyChangedEventHandler != null)
			{
				InterfacePropertyChangedEventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#region Attribute Proxies

		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
		public sealed class SortAttribute : SRDebugger.SortAttribute
		{
			public SortAttribute(int priority) : base(priority)
			{
			}
		}

		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
		public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
		{
			public DisplayNameAttribute(string displayName) : base(displayName)
			{
			}
		}

		[AttributeUsage(AttributeTargets.Property)]
		public sealed class IncrementAttribute : SRDebugger.IncrementAttribute
		{
			public IncrementAttribute(double increment) : base(increment)
			{
			}
		}

		[AttributeUsage(AttributeTargets.Property)]
		public sealed class NumberRangeAttribute : SRDebugger.NumberRangeAttribute
		{
			public NumberRangeAttribute(double min, double max) : base(min, max)
			{
			}
		}
		
		#endregion

		#region SROptions INotifyPropertyChanged implement

		private event PropertyChangedEventHandler InterfacePropertyChangedEventHandler;

		/// <summary>
		/// The explicit implementation keeps the interface event apart from the public
		/// PropertyChanged event, which has the same name but a different delegate type.
		/// </summary>
		event PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
		{
			add { InterfacePropertyChangedEventHandler += value; }
			remove { InterfacePropertyChangedEventHandler -= value; }
		}

		#endregion
	}
