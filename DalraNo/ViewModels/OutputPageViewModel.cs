/*
 * Backs the output settings page. Each property reads and writes a field of
 * ConfigurationProperties.Default, raises PropertyChanged and then reports through the Mediator
 * whether this page's compared settings differ from those in ConfigurationModelInitialValues. The
 * TCP and serial-port flags form an exclusive pair, set together by SetOutputPortValue, which also
 * stores the output port name the check compares. Fixed lists supply the choices for COM port,
 * baud rate, data bits, parity, stop bits and handshake. The constructor fills an empty recipient
 * address with the local host name.
 */
using System.Collections.Generic;
using System.Net;
using Mediator = DalraNo.Helpers.Mediator.Mediator;
using ConfigurationProperties = DalraNo.Configuration.ConfigurationProperties;
using ConfigurationModelInitialValues =
    DalraNo.Models.ConfigurationModelInitialValues;
using DalraNo.ViewModels.Abstraction;
using static DalraNo.Helpers.Mediator.ViewModelMessages;

namespace DalraNo.ViewModels
{
    internal class OutputPageViewModel : ObservableObject
    {
        /// <summary>
        /// These are the values written to outputPort. SetOutputPortValue treats any value other
        /// than the TCP one as the serial choice.
        /// </summary>
        private const string SerialPortNameValue = "sp";
        private const string TcpPortNameValue = "tcp";

        /// <summary>
        /// The lists are built once per instance and never changed afterwards, so adding an item
        /// later would not update a bound view.
        /// </summary>
        public List<string> ComPortsList { get; }
        public List<int> BaudRatesList { get; }
        public List<int> DataBitsList { get; }
        public List<string> ParitiesList { get; }
        public List<string> StopBitsList { get; }
        public List<string> HandshakesList { get; }
        
        public OutputPageViewModel()
        {
            // A null or empty address both trigger the fallback. Because the assignment goes
            // through the property setter, it also raises PropertyChanged and runs the
            // unsaved-changes check during construction.
            if (string.IsNullOrEmpty(ReceipientIpAddress))
            {
                // Dns.GetHostName returns the local machine's host name, not an IP address.
                ReceipientIpAddress = Dns.GetHostName();
            }
            
            ComPortsList = CreateComPortsList();
            // The parity, stop-bits and handshake strings match member names of the
            // System.IO.Ports enums Parity, StopBits and Handshake. They are stored as that text.
            BaudRatesList = new List<int>() { 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 56000, 57600, 115200 };
            DataBitsList = new List<int>() { 5, 6, 7, 8 };
            ParitiesList = new List<string>() {"None", "Even", "Odd", "Mark", "Space" };
            StopBitsList = new List<string>() { "One", "OnePointFive", "Two" };
            HandshakesList = new List<string>() { "None", "XOnXOff", "RequestToSend", "RequestToSendXOnXOff" };
        }

        public bool IsTcpSelected
        {
            get => ConfigurationProperties.Default.isTcpSelected;
            // Choosing goes through SetOutputPortValue, which clears the other option and records
            // "tcp" as the output port; the false a radio group pushes changes nothing.
            set => SetOutputPortValue(value, TcpPortNameValue);
        }

        /// <summary>
        /// Follows the same route as IsTcpSelected with "sp": a true here clears isTcpSelected, and
        /// a false changes nothing.
        /// </summary>
        public bool IsSpSelected
        {
            get => ConfigurationProperties.Default.isSpSelected;
            set => SetOutputPortValue(value, SerialPortNameValue);
        }

        public int? ForwardPort
        {
            get => ConfigurationProperties.Default.forwardPort;
            set
            {
                ConfigurationProperties.Default.forwardPort = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public int? TargetInvalidateSeconds
        {
            get => ConfigurationProperties.Default.targetInvalidateSeconds;
            set
            {
                ConfigurationProperties.Default.targetInvalidateSeconds = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Unlike the numeric settings, this is a plain bool, so it can never be null when
        /// compared.
        /// </summary>
        public bool NetworkDiscovery
        {
            get => ConfigurationProperties.Default.networkDiscoveryEnabled;
            set
            {
                ConfigurationProperties.Default.networkDiscoveryEnabled = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public int? CheckAddressIntervalMinutes
        {
            get => ConfigurationProperties.Default.checkAddressIntervalMinutes;
            set
            {
                ConfigurationProperties.Default.checkAddressIntervalMinutes = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public string? ReceipientIpAddress
        {
            get => ConfigurationProperties.Default.recipientIpAddress;
            set
            {
                ConfigurationProperties.Default.recipientIpAddress = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// The setter stores any string. Nothing checks it against ComPortsList.
        /// </summary>
        public string? SelectedComPort
        {
            get => ConfigurationProperties.Default.comPort;
            set
            {
                ConfigurationProperties.Default.comPort = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public int? SpSenderDelayMilliseconds
        {
            get => ConfigurationProperties.Default.serialPortSenderDelayInMilliseconds;
            set
            {
                ConfigurationProperties.Default.serialPortSenderDelayInMilliseconds = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Null is accepted here, and the check compares it like any other value.
        /// </summary>
        public int? SelectedBaudRate
        {
            get => ConfigurationProperties.Default.baudRate;
            set
            {
                ConfigurationProperties.Default.baudRate = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public int? SelectedDataBits
        {
            get => ConfigurationProperties.Default.dataBits;
            set
            {
                ConfigurationProperties.Default.dataBits = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public string? SelectedParity
        {
            get => ConfigurationProperties.Default.parity_;
            set
            {
                ConfigurationProperties.Default.parity_ = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public string? SelectedStopBits
        {
            get => ConfigurationProperties.Default.stopBits_;
            set
            {
                ConfigurationProperties.Default.stopBits_ = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public string? SelectedHandshake
        {
            get => ConfigurationProperties.Default.handShake_;
            set
            {
                ConfigurationProperties.Default.handShake_ = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Sets the chosen flag, clears the other and stores source as outputPort. A false is the
        /// radio group unchecking the option the user left, whose choice is already recorded.
        /// </summary>
        private void SetOutputPortValue(bool value, string source)
        {
            if (!value)
            {
                return;
            }

            // Example: checking serial while TCP is on gives isSpSelected true, isTcpSelected
            // false and outputPort "sp". Each flag raises its own PropertyChanged, so both radio
            // buttons refresh.
            if (source == TcpPortNameValue)
            {
                ConfigurationProperties.Default.isTcpSelected = value;
                OnPropertyChanged(nameof(IsTcpSelected));

                ConfigurationProperties.Default.isSpSelected = false;
                OnPropertyChanged(nameof(IsSpSelected));
            }
            else
            {
                ConfigurationProperties.Default.isSpSelected = value;
                OnPropertyChanged(nameof(IsSpSelected));

                ConfigurationProperties.Default.isTcpSelected = false;
                OnPropertyChanged(nameof(IsTcpSelected));
            }

            // Only outputPort is compared, not the two flags. Switching back to the starting
            // option therefore clears this page's difference on the port choice.
            ConfigurationProperties.Default.outputPort = source;
            CheckForUnsavedChanges();
        }
        
        /// <summary>
        /// Checks twelve settings in a fixed order and stops at the first difference. Nullable
        /// values follow the rule that null equals null but differs from any value, so clearing a
        /// field that started set counts as a change.
        /// </summary>
        private static void CheckForUnsavedChanges()
        {
            if (ConfigurationModelInitialValues.OutputPortInitialValue != ConfigurationProperties.Default.outputPort)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.ForwardPortInitialValue != ConfigurationProperties.Default.forwardPort)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.TargetInvalidateSecondsInitialValue != ConfigurationProperties.Default.targetInvalidateSeconds)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.NetworkDiscoveryEnabledInitialValue != ConfigurationProperties.Default.networkDiscoveryEnabled)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.CheckAddressIntervalMinutesInitialValue != ConfigurationProperties.Default.checkAddressIntervalMinutes)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.ComPortInitialValue != ConfigurationProperties.Default.comPort)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.SerialPortSenderDelayInMillisecondsInitialValue != ConfigurationProperties.Default.serialPortSenderDelayInMilliseconds)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.BaudRateInitialValue != ConfigurationProperties.Default.baudRate)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.DataBitsInitialValue != ConfigurationProperties.Default.dataBits)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.ParityInitialValue != ConfigurationProperties.Default.parity_)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.StopBitsInitialValue != ConfigurationProperties.Default.stopBits_)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.HandShakeInitialValue != ConfigurationProperties.Default.handShake_)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            // Reached only when all twelve settings match their initial values.
            Mediator.Instance.NotifyColleagues(UnsavedChanges, false);
        }

        /// <summary>
        /// Produces COM1 through COM100 in order, without checking which ports exist on the
        /// machine.
        /// </summary>
        private List<string> CreateComPortsList()
        {
            var comPorts = new List<string>();
            // Example: with 100, the loop runs i = 1..100, giving 100 entries, from "COM1" to
            // "COM100".
            const int numberOfComPorts = 100;

            for (int i = 1; i <= numberOfComPorts; i++)
            {
                comPorts.Add($"COM{i}");
            }

            return comPorts;
        }
    }
}
