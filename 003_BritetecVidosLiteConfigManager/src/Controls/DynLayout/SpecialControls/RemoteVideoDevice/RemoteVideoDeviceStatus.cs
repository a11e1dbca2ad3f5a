/*
 * A bindable row of status data for one remote video device, raising PropertyChanged with the
 * property's name each time a setter runs. The constructors pass everything through ConvertData,
 * which fills the backing fields and a separate array of display strings. GetElementByIndex reads
 * only that array.
 */
using System;
using System.ComponentModel;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
	class RemoteVideoDeviceStatus :INotifyPropertyChanged
	{
		public event  PropertyChangedEventHandler PropertyChanged;

		int m_number;
		string m_name;
		string m_ip;
		string m_status;
		int m_ico;
		string m_lastError;
		string m_recordingTarget;
		string m_bitRate;
		string m_packetsRecorded;
		string m_packetLost;
		int m_button1;
		int m_button2;

		/// <summary>
		/// Returns "" for an index outside 0–9. Slots 7–9 are never filled and stay null, and all
		/// ten slots are null after the parameterless constructor.
		/// </summary>
		public string GetElementByIndex(int index) {
			if (index >= 0 && index < m_stringArray.Length) {
				return m_stringArray[index];
			}
			return "";
		}

		/// <summary>
		/// Each setter stores the value first and then raises the event, so handlers read the new
		/// value. Setters never touch m_stringArray.
		/// </summary>
		public int Number { 
			get{ 
				return m_number;
			}
			set{
				m_number = value;
				RaisePropertyChanged("Number");
			}
		}
		public string Name { 
			get{ 
				return m_name;
			}
			set{
				m_name = value;
				RaisePropertyChanged("Name");
			}
		}
		public string IP { 
			get{ 
				return m_ip;
			}
			set{
				m_ip = value;
				RaisePropertyChanged("IP");
			}
		}
		public string Status { 
			get{ 
				return m_status;
			}
			set{
				m_status = value;
				RaisePropertyChanged("Status");
			}
		}
		public int StatusIcon {
			get{
				return m_ico;
			}
			set{
				m_ico = value;
				RaisePropertyChanged("StatusIcon");
			}
		}
		public string LastError { 
			get{ 
				return m_lastError;
			}
			set{
				m_lastError = value;
				RaisePropertyChanged("LastError");
			}
		}
		public string RecordingTarget { 
			get{
				return m_recordingTarget;
			}
			set{
				m_recordingTarget = value;
				RaisePropertyChanged("RecordingTarget");
			}
		}
		public string BitRate { 
			get{
				return m_bitRate;
			}
			set{
				m_bitRate = value;
				RaisePropertyChanged("BitRate");
			}
		}
		public string PacketsRecorded { 
			get{
				return m_packetsRecorded;
			}
			set{
				m_packetsRecorded = value;
				RaisePropertyChanged("PacketsRecorded");
			}
		}
		public string PacketLost { 
			get{
				return m_packetLost;
			}
			set{
				m_packetLost = value;
				RaisePropertyChanged("PacketLost");
			}
		}
		public int ButtonInit {
			get{
				return m_button1;
			}
			set{
				m_button1 = value;
				RaisePropertyChanged("ButtonInit");
			}
		}
		public int ButtonRecord {
			get{
				return m_button2; 
			}
			set{
				m_button2 = value;
				RaisePropertyChanged("ButtonRecord");
			}
		}

		/// <summary>
		/// Indexed display copies: 0 is the name with the IP in parentheses on a second line, 1 is
		/// the status, 2 the error, 3 the target, 4 the bit rate, 5 the packets recorded and 6 the
		/// packets lost.
		/// </summary>
		String[] m_stringArray = new String[10];

		/// <summary>
		/// These defaults leave the display array empty, so GetElementByIndex returns null until
		/// ConvertData runs.
		/// </summary>
		public RemoteVideoDeviceStatus()
		{
			m_number=0;
			m_name="";
			m_ip="0.0.0.0";
			m_status="";
			m_ico=0;
			m_lastError="";
			m_recordingTarget="";
			m_bitRate="";
			m_packetsRecorded="";
			m_packetLost="";
			m_button1 = 0;
			m_button2 = 0;

		}

		/// <summary>
		/// Assigns the fields directly rather than through the properties, so no PropertyChanged
		/// events fire while an instance is being constructed.
		/// </summary>
		void ConvertData(int num, string name, string ip, string status, int statusIco, string error, string recordingTarget, int isciIndex, int lunIndex, int spanIndex, 
		                    string bitrate, string packetRecorded, string packetLost, int initrec, int startrec)
		{
			// here we have to convert them manually, because in the form the strings will
			// not be updated otherwise when we call GetElementByIndex(int index)
			m_stringArray[0] = name +"\r\n(" + ip + ")";
			m_stringArray[1] = status;
			m_stringArray[2] = error;
			m_stringArray[3] = recordingTarget;
			m_stringArray[4] = bitrate;
			m_stringArray[5] = packetRecorded;
			m_stringArray[6] = packetLost;

			m_number = num;
			m_name = name;
			m_ip = ip;
			m_status = status;
			m_ico = statusIco;
			m_lastError = error;
			m_recordingTarget = recordingTarget;
			m_bitRate = bitrate;
			m_packetsRecorded = packetRecorded;
			m_packetLost = packetLost;
			m_button1 = initrec;
			m_button2 = startrec;
		}
		/// <summary>
		/// The recorded-packets text is the sum of three counters; for example, 10 without wait, 5
		/// with wait and 100 recorded give "115".
		/// </summary>
		public RemoteVideoDeviceStatus(int num, string name, string ip, string status, int statusIco, string error, string recordingTarget, int isciIndex, int lunIndex, int spanIndex,
			string bitrate, int packetAllocWait, int packetAllocNoWait, int packetRecorded, string packetLost, int initrec, int startrec)
		{
			ConvertData(num , name, ip, status, statusIco, error, recordingTarget, isciIndex, lunIndex, spanIndex, 
				bitrate, (packetAllocNoWait + packetAllocWait+packetRecorded).ToString(),
				packetLost, initrec, startrec);
		}

		/// <summary>
		/// Passes the recorded-packets text through unchanged.
		/// </summary>
		public RemoteVideoDeviceStatus(int num, string name, string ip, string status, int statusIco, string error, string recordingTarget, int isciIndex, int lunIndex, int spanIndex,
			string bitrate, string packetRecorded, string packetLost, int initrec, int startrec)
		{
			ConvertData(num , name, ip, status, statusIco, error, recordingTarget, isciIndex, lunIndex, spanIndex, 
				bitrate,packetRecorded,	packetLost, initrec, startrec);
		}

		/// <summary>
		/// The event is null when nothing has subscribed, so it is checked before being raised.
		/// </summary>
		private void RaisePropertyChanged(string propertyName)
		{
			if(PropertyChanged != null)
				PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
		}
	}
}
