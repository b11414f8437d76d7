/*
 * Fills Entries, newest first, with the protocol manager's stored events from the last Days days
 * up to now. It then keeps the list current by inserting each event the manager reports at the
 * top. Refresh runs once in the constructor and again on RefreshCommand, each time starting from
 * an empty list. Events arriving from the background thread are posted to the dispatcher, so
 * Entries is changed only there, and Dispose removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.Windows
{
	/// <summary>
	/// Reads the protocol entries of the last Days days from the protocol manager and adds each new
	/// event that its ProtocolEventAdded reports (on a background thread, hence the dispatcher).
	/// </summary>
	public class ProtocolViewModel : IDisposable
	{
		public class ProtocolRow
		{
			public string Time { get; set; }
			public string EventType { get; set; }
			public string Text { get; set; }
			public bool IsError { get; set; }
		}

		private readonly IBackgroundServices m_background_services;
		private readonly ISG3GuiClient m_client;
		private readonly Dispatcher m_dispatcher;

		public ProtocolViewModel(IBackgroundServices background_services, ISG3GuiClient client, Dispatcher dispatcher)
		{
			m_background_services = background_services;
			m_client = client;
			m_dispatcher = dispatcher;
			// Default window of one week; a change takes effect on the next refresh.
			Days = 7;
			Entries = new ObservableCollection<ProtocolRow>();
			RefreshCommand = new RelayCommand(p => Refresh());
			m_background_services.ProtocolManager.ProtocolEventAdded += OnProtocolEventAdded;
			Refresh();
		}

		public string Title { get { return TransLator.TransLate("DLG_PROTOCOL", "<protocol>"); } }
		public string LabelDays { get { return TransLator.TransLate("LABEL_PROTOCOL_DAYS", "<days:>"); } }
		public string LabelRefresh { get { return TransLator.TransLate("BUTTON_REFRESH", "<refresh>"); } }

		public int Days { get; set; }

		public ObservableCollection<ProtocolRow> Entries { get; private set; }

		public ICommand RefreshCommand { get; private set; }

		private void Refresh()
		{
			// Clearing first means rows from the previous read never survive a failed one.
			Entries.Clear();
			try
			{
				List<IProtocolEvent> events = new List<IProtocolEvent>();
				// Days below 1 count as 1, so with Days = 0 the window is the last 24 hours. Rows
				// are added only when the call reports success and hands back a list.
				if (m_background_services.ProtocolManager.GetProtocolEntries(DateTime.Now.AddDays(-Math.Max(1, Days)), DateTime.Now, ref events) && events != null)
				{
					foreach (IProtocolEvent protocol_event in events.OrderByDescending(e => e.EventDateTime))
						Entries.Add(ToRow(protocol_event));
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and not passed on to the window.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}

		private ProtocolRow ToRow(IProtocolEvent protocol_event)
		{
			return new ProtocolRow
			{
				Time = protocol_event.EventDateTime.ToString("G", CultureInfo.CurrentCulture),
				EventType = protocol_event.EventTypeString,
				Text = protocol_event.GetDisplayText(m_client, m_background_services.DataSource),
				IsError = protocol_event.IsError
			};
		}

		private void OnProtocolEventAdded(object sender, IProtocolEvent e)
		{
			// Inserting at index 0 keeps the newest-first order.
			m_dispatcher.BeginInvoke(new Action(() => Entries.Insert(0, ToRow(e))));
		}

		public void Dispose()
		{
			m_background_services.ProtocolManager.ProtocolEventAdded -= OnProtocolEventAdded;
		}
	}
}
