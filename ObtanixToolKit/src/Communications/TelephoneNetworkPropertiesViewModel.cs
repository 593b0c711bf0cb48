/*
 * Wraps a telephone network's properties object so its phone number and recent-number list can be
 * bound as change-notifying properties. SetNetworkProperties must run before any property is read,
 * since each one reads through the stored object. It moves the subscription to the new object, so
 * only that object's NetworkPropertyChanged is passed on. ArePropertiesValid reports the object's
 * own validity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using static Obtanix.Servlink.Serial.TelephoneNetwork;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
	public class TelephoneNetworkPropertiesViewModel : INotifyPropertyChanged, INetworkPropertiesViewModel
	{
		public event Action NetworkPropertyChanged;

		private NetworkProperties _networkProperties;

		private const int MaxLastUsedCount = 10;

		public List<string> LastUsedPhoneNumbers
		{
			// Each get returns a new list, so changes reach the stored array only when assigned
			// back through the setter.
			get { return _networkProperties.LastUsedPhoneNumbers.ToList(); }
			set
			{
				_networkProperties.LastUsedPhoneNumbers = value.ToArray();
				SignalPropertyChanged(() => LastUsedPhoneNumbers);
			}
		}

		public string PhoneNumber
		{
			get { return _networkProperties.PhoneNumber; }
			set
			{
				_networkProperties.PhoneNumber = value;
				SignalPropertyChanged(() => PhoneNumber);
			}
		}

		public bool ArePropertiesValid { get { return _networkProperties.AreValid; } }

		/// <summary>
		/// Unsubscribing from the previous object first stops a replaced properties object from
		/// still raising this view model's event.
		/// </summary>
		public void SetNetworkProperties(INetwork network, bool loadingApplication)
		{
			if (_networkProperties != null)
			{
				_networkProperties.NetworkPropertyChanged -= OnNetworkPropertyChanged;
			}
			// The cast throws unless network.Properties is the telephone NetworkProperties type.
			_networkProperties = (NetworkProperties)network.Properties;
			_networkProperties.NetworkPropertyChanged += OnNetworkPropertyChanged;
			// Both bound properties are signalled again because they now read from a different
			// object.
			SignalPropertyChanged(() => LastUsedPhoneNumbers);
			SignalPropertyChanged(() => PhoneNumber);
		}

		private void OnNetworkPropertyChanged()
		{
			// Copying the delegate to a local keeps a handler removed between the null check and
			// the call from leaving it null.
			var handler = NetworkPropertyChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// Same most-recent rule as the panel: remove any copy, insert at the front, keep at most
		/// 10.
		/// </summary>
		private void AddLastUsedPhoneNumber(string phoneNumber)
		{
			var phoneNumbers = LastUsedPhoneNumbers;
			if (phoneNumbers.Contains(phoneNumber))
			{
				phoneNumbers.Remove(phoneNumber);
			}
			phoneNumbers.Insert(0, phoneNumber);
			while (phoneNumbers.Count > MaxLastUsedCount)
			{
				phoneNumbers.RemoveAt(phoneNumbers.Count - 1);
			}
			LastUsedPhoneNumbers = phoneNumbers;

			SignalPropertyChanged(() => LastUsedPhoneNumbers);
			// The current number always follows the front entry of the list.
			PhoneNumber = phoneNumbers[0];
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged.Notify(property);
			}
		}

		#endregion
	}
}
