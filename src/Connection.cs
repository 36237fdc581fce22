using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows.Forms;

namespace MSGAlert
{
	/// <summary>
	/// Connection contains all of the interactions with the MSG messenger server.
	/// It also processes all the data received from the server.
	/// </summary>
	public class Connection
	{
		public AsyncCallback m_callback;

		//Constructor
		public Connection(Setting settings, LoginForm loginForm)
		{
			this.settings = settings;
			this.loginForm = loginForm;
		}

		/// <summary>
		/// Attempts to connect to the MSG messenger server.  Returns true if a connection
		/// is made.  Otherwise the client is marked offline, the user is told and false is returned
		/// </summary>
		/// <returns>bool</returns>
		public bool StartClient()
		{
			try
			{
				IPHostEntry hostEntry= Dns.GetHostEntry(settings.getNotifyHost());
				IPAddress ipAddress = hostEntry.AddressList[0];
				m_client = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				string portNum = settings.getNotifyPort();
				int portn = Convert.ToInt32(portNum, 10);
				IPEndPoint ipEnd = new IPEndPoint(ipAddress,portn);
				m_client.Connect(ipEnd);
				
				if (m_client.Connected)
				{
					return true;
				}
				else
				{
					return false;
					
				}
			}
				
			catch(SocketException ex)
			{
				CloseClient();
				loginForm.HandleCommand("status=offline");
				string msg = "Could not connect to MSG server. \n" + ex.Message;
				MessageBox.Show(msg, "MSG Alert");
				utils.writeDebug("StartClient SocketException: " + ex.Message, settings.getDebugMode());

				return false;
			}
		}
		
		/// <summary>
		/// Sends the username, password, and client info to the MSG server.  If the username and password
		/// are valid, the server will respond with the actual username, username alias, and the current status
		/// </summary>
		/// <param name="password"></param>
		/// <returns>bool</returns>
		public bool LoginUser(string password)
		{
			string username = utils.encode(settings.getUsername());
			password = utils.encode(password);

			string loginRqst = username + delimiter + password + delimiter + settings.getResource() + delimiter + settings.getHost() + delimiter;

			//convert the login string into a byte array
			Byte[] data = Encoding.UTF8.GetBytes(loginRqst);
			
			if (m_client != null)
			{
				m_client.Send(data);
				utils.writeDebug("Login Request sent", settings.getDebugMode());
			}

			//we are expecting a response from the MSG server, wait for one...
			WaitForData();

			return true;
		}

		/// <summary>
		/// Closes the socket connection to the MSG server
		/// </summary>
		public void CloseClient()
		{
			try
			{
				if (null != m_client)
				{
					m_client.Close();
					m_client = null;
				}
			}
			catch (System.Exception e)
			{
				utils.writeDebug("CloseClient Exception: " + e.Message, settings.getDebugMode());
			}
		}
		
		/// <summary>
		/// Builds the correct command string to send to the MSG server, turns it
		/// into a byte array and sends it.
		/// </summary>
		/// <param name="msg">A string containing a valid message command</param>
		public void SendMessage(string msg)
		{
			try
			{
				Byte[] data = Encoding.UTF8.GetBytes(msg + delimiter);
				m_client.Send(data);
				utils.writeDebug("Message sent: " + msg, settings.getDebugMode());
			}
			catch (System.Exception e)
			{
				utils.writeDebug("SendMessage Exception: " + e.Message, settings.getDebugMode());
			}
		}

		/// <summary>
		/// Waits for data to be sent from the MSG server (commands to be processed) before returning
		/// </summary>
		private void WaitForData()
		{
			try
			{
				if (null == m_callback)
				{
					m_callback = new AsyncCallback(OnDataReceived);
				}
				m_result = m_client.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, m_callback, null);
			}
			catch(SocketException ex)
			{
				ConnectionTerminated("WaitForData SocketException: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Processes the data that was sent by the MSG server.  It simply reads the byte
		/// array that the server sent into a char array and then writes it into a string.
		/// It then calls the ProcessQueue method to process the data (commands)
		/// </summary>
		/// <param name="asyn"></param>
		private void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				//read the message into a byte array
				int bytesReceived = m_client.EndReceive(asyn);

				if (bytesReceived == 0)
				{
					ConnectionTerminated("OnDataReceived: Socket has been closed by the server");
					return;
				}

				//convert the byte array into a string
				char[] chars = new char[decoder.GetCharCount(m_buffer, 0, bytesReceived)];
				int charLen = decoder.GetChars(m_buffer, 0, bytesReceived, chars, 0);
				string dataReceived = new string(chars, 0, charLen);
				localBuffer += dataReceived;

				int indexOf;

				indexOf = localBuffer.IndexOf(Connection.delimiter);
				while (indexOf >= 0)
				{
					string cmd = localBuffer.Substring(0, indexOf);
					//remove the line breaks
					string tmp = Regex.Replace(cmd, "[\n\r]", "", RegexOptions.Multiline);

					processQ.Enqueue(tmp);

					//remove the processed command
					localBuffer = localBuffer.Remove(0, indexOf + Connection.delimiter.Length);
					indexOf = localBuffer.IndexOf(Connection.delimiter);
				}

				//process the queue
				ProcessQueue();

				//wait for a response from the MSG server
				WaitForData();
			}
			catch(ObjectDisposedException)
			{
				ConnectionTerminated("OnDataReceived ObjectDisposedException: Socket has been closed");
			}
			catch(SocketException ex)
			{
				ConnectionTerminated("OnDataReceived SocketException: " + ex.Message);
			}
			catch(Exception ex)
			{
				ConnectionTerminated("OnDataReceived Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Called when a normal disconnect occurs, either client or server triggered
		/// </summary>
		/// <param name="error">A string for logging containing more information about the disconnect</param>
		public void ConnectionTerminated(string error)
		{
			try
			{
				loginForm.HandleCommand("status=offline");
				loginForm.MessageAlertBalloon("Disconnected");
				CloseClient();

				utils.writeDebug("Connection Terminated: " + error, settings.getDebugMode());
			}
			catch (System.Exception e)
			{
				utils.writeDebug("ConnectionTerminated Exception: " + e.Message, settings.getDebugMode());
			}
		}

		/// <summary>
		/// Processes all of the commands that are queued to be processed.  It iterates
		/// through the queue calling the HandleCommand method on each one and sends "OK"
		/// to the server after each one to acknowledge that it has been processed.
		/// Sometimes multiple commands are sent at once.
		/// </summary>
		private void ProcessQueue()
		{
			//Iterate through the queue processing each command
			foreach (Object o in processQ)
			{
				string dataReceived = (string)o;
				loginForm.HandleCommand(dataReceived);
				utils.writeDebug("Handling command: " + dataReceived, settings.getDebugMode());
				//ready to process next command
				SendMessage("OK");
			}

			//Clear the queue, we have processed all of the commands
			processQ.Clear();
		}

		private Setting settings;
		private LoginForm loginForm;
		private Socket m_client;
		private static int bufferSize = 200;
		private static string delimiter = "\n";
		private Utils utils = new Utils();
		IAsyncResult m_result;
		private byte[] m_buffer = new byte[Connection.bufferSize];
		//keeps a character that is split between two receives
		private Decoder decoder = Encoding.UTF8.GetDecoder();
		private string localBuffer = "";
		private Queue processQ = new Queue();
	}
}
