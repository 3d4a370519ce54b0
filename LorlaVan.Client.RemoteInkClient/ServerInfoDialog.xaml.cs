/*
 * WPF dialog that asks for a server name and port and reports the result through events when it
 * closes. Validation is computed from the text boxes on each read: the name must be a host name or
 * IP address that Uri recognizes, and the port must parse as an unsigned 16-bit number. The OK
 * button is enabled only while both hold. Closing through OK raises OkClicked with the parsed
 * values; any other close, including the window's close button, raises CancelClicked. The name box
 * starts with a resource default that is cleared on focus, and the port box starts with the
 * configured service port.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
	///<summary>
	/// Interaction logic for ServerInfoDialog.xaml
	///</summary>
	internal partial class ServerInfoDialog : Window
	{
		public delegate void OkClickHandler(string serverName, ushort serverPort);
		public delegate void CancelClickHandler();
		public event OkClickHandler OkClicked;
		public event CancelClickHandler CancelClicked;

		private bool IsValid
		{
			get
			{
				return (ServerPortIsValid && ServerNameIsValid);
			}
		}

		private bool ServerNameIsValid
		{
			get
			{
				return (ServerName != null);
			}
		}
		
		/// <summary>
		/// Null when the box is missing or Uri.CheckHostName returns Unknown, as it does for empty
		/// text or text with spaces.
		/// </summary>
		private string ServerName
		{
			get
			{
				string retVal = null;

				if (serverName != null)
				{
					var uriCheckHostName = Uri.CheckHostName(serverName.Text);

					if (uriCheckHostName != UriHostNameType.Unknown)
					{
						retVal = serverName.Text;
					}
				}

				return retVal;
			}
		}

		private ushort ServerPort
		{
			get
			{
				object port = ServerPortInABox;

				return ((port == null) ? (ushort)0 : (ushort)port);
			}
		}

		private bool ServerPortIsValid
		{
			get 
			{
				return (ServerPortInABox != null);
			}
		}

		/// <summary>
		/// Boxed so that null can mean an invalid port. Invariant parsing accepts e.g. "8080" but
		/// rejects "65536" and "-1", and each read reparses the text and logs a rejection again.
		/// </summary>
		private object ServerPortInABox
		{
			get
			{
				object retVal;
				
				ushort p = 0;
				
				if (ushort.TryParse(serverPort.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out p))
				{
					retVal = p;
				}
				else
				{
					Logger.Instance.Log(String.Format("Invalid port {0} specified by user.", serverPort.Text), MessageSeverity.Error);
					retVal = null;
				}

				return retVal;
			}
		}

		public ServerInfoDialog()
		{
			InitializeComponent();

            serverName.Text = LorlaVan.Client.RemoteInkClient.Resources.ServerNameDefault;
			serverPort.Text = Config.ServicePort.ToString(CultureInfo.InvariantCulture);
		}

		#region EventHandlers
		
		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;

			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// DialogResult is true only after okButton_Click, so every other way of closing counts
			// as cancel.
			var dialogOk = DialogResult.GetValueOrDefault();

			if (dialogOk)
			{
				if (OkClicked != null)
				{
					OkClicked(ServerName, ServerPort);
				}
			}
			else
			{
				if (CancelClicked != null)
				{
					CancelClicked();
				}
			}
 		}

		private void PortOrNameTextChanged(object sender, TextChangedEventArgs args)
		{
			// TextChanged can fire during InitializeComponent, before the window is fully built,
			// so validation waits until it is initialized.
			if (IsInitialized)
			{
				okButton.IsEnabled = IsValid;
			}
		}

		private void serverName_GotFocus(object sender, RoutedEventArgs args)
		{
            if (serverName.Text == LorlaVan.Client.RemoteInkClient.Resources.ServerNameDefault)
			{
                this.serverName.Text = "";
			}
		}
		#endregion
	}
}
