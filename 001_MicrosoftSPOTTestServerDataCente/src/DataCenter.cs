/*
 * Connects callers to one data center's services. The DataCenter constructor fetches the center's
 * properties in one call and keeps the endpoint holders and a PassportSite built from them. The
 * Stations property asks the radio relayer for the station list on every read and returns the
 * stations sorted by call sign. Each Station creates its own relayer proxy when first needed.
 * FrameStream uses that proxy to read frames on demand, by frame number or by time. Subscribing to
 * OnFrame or OnFrame2 starts a background thread that polls the same proxy, delivers frames and
 * raises OnStatusChanged. Service keys and the data provider proxy are addressed relative to the
 * gray box root, and both throw when that root is null.
 */
namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib
{
	using System;
	using System.IO;
	using System.Xml.Serialization;
	using Microsoft.SPOT.Test.Server.DataCenterCoreLib.RadioRelayerWebService;
	using Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataProviderService;
	using Microsoft.SPOT.Test.Server.DataCenterCoreLib.KeyService;
	using Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataCenterPropertyService;
	using Microsoft.SPOT.Test.Server.UserLib;
	using System.Threading;

	/// <summary>
	///     Data Center Instance
	///     </summary>
	public class DataCenter
	{
		//Members
		private Station[]			 stations;
		/// <summary>
		/// Null means the key and data provider services are unavailable for this center. When set,
		/// it always ends in a slash.
		/// </summary>
		private string				 grayboxRootURL = null;
		private string				 radioRelayerURL;
		private string				 subscriptionDataServicesURL = null;
		private string				 environment;

		//Data members
		private string				 radioRelayerNet;

		private PassportSite		 passport;

		private MSNDirectWeb		 mainWeb = null;
		private PaparazziService	 paparazzi = null;
		private CalendarService		 calendar = null;
		private BreakingNewsService	 breakingNews = null;
		private NotificationService	 notification = null;

		/// <summary>
		/// Copies the properties for ident.Environment out of a single service call. Each endpoint
		/// holder gets its address and a back reference to this instance, so a caller holding only
		/// the holder can reach the owning center.
		/// </summary>
		public DataCenter(DataCenterItem ident)
		{
			// Contact database and get properties
			PropertyService dcpService = new PropertyService();
			// Asks the same service that the data centre list came from.
			if( DataCenterItemList.webServiceURL != null ) dcpService.Url = DataCenterItemList.webServiceURL;
			DataCenterCacheObject props = dcpService.GetDataCenterProperties(ident.Environment);

			environment = props.environment;
			radioRelayerURL = props.relayerURL;
			radioRelayerNet = props.relayerNet;
			mainWeb = new MSNDirectWeb();
			mainWeb.url = props.mainWebURL;
			mainWeb.dc = this;
			paparazzi = new PaparazziService();
			paparazzi.url = props.paparazziServiceURL;
			paparazzi.dc = this;
			calendar = new CalendarService();
			calendar.url = props.calendarServiceURL;
			calendar.dc = this;
			breakingNews = new BreakingNewsService();
			breakingNews.url = props.breakingNewsServiceURL;
			breakingNews.dc = this;
			notification = new NotificationService();
			notification.url = props.notificationServiceURL;
			notification.dc = this;
			grayboxRootURL = props.grayboxRootURL;
			// The trailing slash lets GetKey and DataProviderServiceObject append a bare file
			// segment. A null root stays null because those members test for null.
			if( grayboxRootURL != null && !grayboxRootURL.EndsWith( "/" ) ) grayboxRootURL += "/";
			subscriptionDataServicesURL = props.subscriptionDataServicesURL;
			if( subscriptionDataServicesURL != null && !subscriptionDataServicesURL.EndsWith( "/" ) ) subscriptionDataServicesURL += "/";
			passport = new PassportSite( props.siteID, props.passportEnvironment, props.passportSignUpURL, props.passportSignInURL, props.passportSignOutURL, props.passportSignUpXmlURL );
		}

		public string Environment
		{
			get { return environment; }
		}

		public PassportSite PassportSite
		{
			get { return passport; }
		}

		/// <summary>
		/// Every read calls the relayer again and replaces the stations field with a new array.
		/// Lists returned earlier keep their own arrays.
		/// </summary>
		public StationList Stations
		{
			get
			{
				RadioRelayer rr = new RadioRelayer();
				rr.Url = radioRelayerURL;
				StationInfo[] stationInfos = rr.GetStationInfoList( radioRelayerNet );
				rr = null;
				stations = new Station[ stationInfos.Length ];
				int n = 0;
				// Each station carries the relayer network and address so it can build its own
				// proxy later.
				foreach( StationInfo s in stationInfos )
					stations[ n++ ] = new Station( s.CallSign, s.Region, s.Frequency, radioRelayerNet, radioRelayerURL );

				// Sorting by call sign is what the string indexer of StationList relies on, since
				// it uses binary search.
				Array.Sort( stations );
				StationList sl = new StationList();
				sl.stations = stations;
				return  sl;
			}
		}

		public DataProviderService.DataProviderService DataProviderServiceObject
		{
			get
			{
				if( grayboxRootURL == null )
					throw new Exception( "Service not support for this data center.  See your network administrator" );
				DataProviderService.DataProviderService svc = new DataProviderService.DataProviderService();
				Uri u = new Uri( svc.Url );
				// Keeps only the file part of the proxy's default address and puts it under the
				// gray box root. For example, a default address whose last segment is Service.asmx
				// becomes the root followed by Service.asmx.
				svc.Url = grayboxRootURL + u.Segments[ u.Segments.Length - 1 ];
				// SOAP client timeouts are in milliseconds, so this allows about 16.7 minutes per
				// call.
				svc.Timeout = 1000000;
				return svc;
			}
		}

		public Key CurrentServiceKey
		{
			get { return GetKey( ServiceKeyType.CURRENT ); }
		}

		public Key NextServiceKey
		{
			get { return GetKey( ServiceKeyType.NEXT ); }
		}

		/// <summary>
		/// Builds a fresh key service proxy on each call, aims it at the gray box root the same way
		/// as DataProviderServiceObject, and wraps the returned record in a Key.
		/// </summary>
		private Key GetKey( ServiceKeyType type )
		{
			if( grayboxRootURL == null )
				throw new Exception( "Service not support for this data center.  See your network administrator" );
			KeyServiceClass svc = new KeyServiceClass();
			Uri u = new Uri( svc.Url );
			svc.Url = grayboxRootURL + u.Segments[ u.Segments.Length - 1 ];
			return new Key( svc.GetServiceKey( type ) );
		}

		public MSNDirectWeb MSNDirectWeb
		{
			get { return mainWeb; }
		}

		public PaparazziService PaparazziService
		{
			get { return paparazzi; }
		}

		public BreakingNewsService BreakingNewsService
		{
			get { return breakingNews; }
		}

		public NotificationService NotificationService
		{
			get { return notification; }
		}

		public CalendarService CalendarService
		{
			get { return calendar; }
		}
	}

	/// <summary>
	/// A read-only view over a station array that DataCenter.Stations has sorted by call sign.
	/// </summary>
	public class StationList : System.Collections.IEnumerable
	{
		internal Station[] stations;

		public Station this[int index]
		{
			get { return stations[ index ]; }
		}

		public Station this[ string callSign ]
		{
			get
			{
				// Station.CompareTo accepts a plain string, so the call sign can be searched for
				// directly. A negative result means no match, and the indexer then returns null.
				int n = Array.BinarySearch( stations, callSign );
				if( n < 0 ) return null;
				return stations[ n ];
			}
		}

		/// <summary>
		/// Returns the backing array itself, so changes to it are seen by this list.
		/// </summary>
		public Station[] toArray()
		{
			return stations;
		}

		public int Length
		{
			get { return stations.Length; }
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return stations.GetEnumerator();
		}
	}

	/// <summary>
	/// Holds one service key record. The properties hand out the internal arrays directly.
	/// </summary>
	public class Key
	{
		internal byte[]		symmetricKey;
		internal byte[]		keyFingerprint;
		internal DateTime	expirationDate;

		internal Key( byte[] key, byte[] fingerprint, DateTime expireDate )
		{
			symmetricKey = key; keyFingerprint = fingerprint; expirationDate = expireDate;
		}

		internal Key( KeyRecord pKey )
		{
			symmetricKey = pKey.SymmetricKey;
			keyFingerprint = pKey.KeyFingerPrint;
			expirationDate = pKey.ExpirationDate;
		}

		public byte[] SymmetricKey
		{
			get { return symmetricKey; }
		}
		public byte[] KeyFingerprint
		{
			get { return keyFingerprint; }
		}
		public DateTime ExpirationDate
		{
			get { return expirationDate; }
		}

		public string ToSymmetricKeyString()
		{
			string s = "";
			// Each byte becomes uppercase hex with no padding. For example, bytes 0x0A and 0x1F
			// give "A1F".
			for( int i = 0; i < symmetricKey.Length; i++ ) s += string.Format( "{0:X}", symmetricKey[i] );
			return s;
		}

		public string ToKeyFingerprintString()
		{
			string s = "";
			for( int i = 0; i < keyFingerprint.Length; i++ ) s += string.Format( "{0:X}", keyFingerprint[i] );
			return s;
		}
	}

	/// <summary>
	/// Holds an endpoint address and its owning DataCenter. Both are filled in only by the
	/// DataCenter constructor, and the protected constructor limits creation to the derived service
	/// classes.
	/// </summary>
	public abstract class DataCenterWebReference
	{
		internal string			url;
		internal DataCenter		dc;

		public string URL { get { return url; } }
		public DataCenter DataCenter { get { return dc; } }

		protected DataCenterWebReference(){}
	}

	public class MSNDirectWeb : DataCenterWebReference
	{}

	public class CalendarService : DataCenterWebReference
	{}

	public class BreakingNewsService : DataCenterWebReference
	{}

	public class NotificationService : DataCenterWebReference
	{}

	public class PaparazziService : DataCenterWebReference
	{}

	/// <summary>
	/// Read maps relayer frame statuses onto these values. UNKNOWN is the value before the first
	/// read.
	/// </summary>
	public enum FrameStreamStatus
	{
		GOOD_FRAME = 0,
		MISSING_FRAME,
		END_OF_STREAM,
		UNKNOWN,
		EXCEPTION,
		INVALID,
	}

	/// <summary>
	/// Reads one station's frames on demand, tracking a frame number position and, after a time
	/// seek, a time position.
	/// </summary>
	public class FrameStream
	{
		private Station						station;
		private FrameStreamInfo				streamInfo;
		private FrameStreamStatus			readStatus = FrameStreamStatus.UNKNOWN;
		private UInt32						numberPosition;
		private DateTime					timePosition;
		private bool						useTime;
		private DateTime					streamInfoTimeStamp;

		/// <summary>
		/// Fetches the stream bounds once and starts both positions at the stream's first frame.
		/// ResetTimeStamp makes the next SetInfo fetch the bounds again.
		/// </summary>
		public FrameStream( Station s )
		{
			station = s;
			streamInfo = station.RelayerInstance.GetFrameStreamInfo( station.Network, station.CallSign );
			ResetTimeStamp();
			numberPosition = streamInfo.frameStreamStartNumber;
			timePosition = streamInfo.frameStreamStartTime;
		}

		public Station Station { get { return station; } }

		public FrameStreamStatus ReadStatus { get { return readStatus; } }

		/// <summary>
		/// Fetches by time only right after Seek(DateTime), otherwise by frame number. NO_STATION
		/// and TOO_OLD throw after recording the status, and NOT_READY returns the relayer's bytes
		/// without moving the position.
		/// </summary>
		public byte[] Read()
		{
			Frame2 frame;
			if( useTime ) frame = station.RelayerInstance.GetFrame( station.Network, station.CallSign, timePosition );
			else          frame = station.RelayerInstance.GetFrame( station.Network, station.CallSign, numberPosition );
			switch( frame.status )
			{
				case FRAME_STATUS.MISSING:
					readStatus = FrameStreamStatus.MISSING_FRAME;
					// A missing frame is skipped by moving past the number the relayer reports, so
					// the next Read asks for the following frame, after a time seek too.
					numberPosition = frame.frameNumber + 1;
					break;
				
				case FRAME_STATUS.GOOD:
					readStatus = FrameStreamStatus.GOOD_FRAME;
					// Following the returned number means that after a time seek, reading
					// continues by number from the frame actually found.
					numberPosition = frame.frameNumber + 1;
					break;
				
				case FRAME_STATUS.NO_STATION:
					readStatus = FrameStreamStatus.INVALID;
					ResetTimeStamp();
					throw new Exception( "Station does not exist.  The stream is invalid" );
				
				case FRAME_STATUS.NOT_READY:
					readStatus = FrameStreamStatus.END_OF_STREAM;
					ResetTimeStamp();
					break;
				
				case FRAME_STATUS.TOO_OLD:
					readStatus = FrameStreamStatus.EXCEPTION;
					ResetTimeStamp();
					throw new Exception( "Stream position beyond start of stream" );
				
				default:
					readStatus = FrameStreamStatus.EXCEPTION;
					throw new Exception( "Unexpected frame status.  Method out of date" );
			}
			// Only reached for GOOD, MISSING and NOT_READY, so a failed time read keeps the time
			// position for the next attempt.
			useTime = false;
			return frame.frameBytes;
		}

		/// <summary>
		/// Refreshes the bounds first, so the check is against the current start of the stream.
		/// </summary>
		public void Seek( UInt32 frameNumber )
		{
			SetInfo();
			if( frameNumber < StartFrameNumber ) throw new Exception( "Attempt to seek beyond the beginning of the stream" );
			useTime = false;
			numberPosition = frameNumber;
		}

		public void Seek( DateTime frameTime )
		{
			SetInfo();
			if( frameTime < StartTime ) throw new Exception( "Attempt to seek beyond the beginning of the stream" );
			useTime = true;
			timePosition = frameTime;
		}

		public UInt32 FrameLength
		{
			get
			{
				SetInfo();
				// For example, a start of 100 and an end of 250 give 150.
				return streamInfo.frameStreamEndNumber - streamInfo.frameStreamStartNumber;
			}
		}

		public TimeSpan TimeLength
		{
			get
			{
				SetInfo();
				return streamInfo.frameStreamEndTime.Subtract( streamInfo.frameStreamStartTime );
			}
		}

		public UInt32 StartFrameNumber
		{
			get
			{
				SetInfo();
				return streamInfo.frameStreamStartNumber;
			}
		}

		public DateTime StartTime
		{
			get
			{
				SetInfo();
				return streamInfo.frameStreamStartTime;
			}
		}

		public UInt32 EndFrameNumber
		{
			get
			{
				SetInfo();
				return streamInfo.frameStreamEndNumber;
			}
		}

		public DateTime EndFrameTime
		{
			get
			{
				SetInfo();
				return streamInfo.frameStreamEndTime;
			}
		}

		/// <summary>
		/// Moves the stamp two minutes back, so the one-minute check in SetInfo fails and the next
		/// call refetches the bounds.
		/// </summary>
		private void ResetTimeStamp()
		{
			streamInfoTimeStamp = DateTime.Now.AddMinutes( -2 );
		}

		/// <summary>
		/// Returns early only when the stamp is within the last minute. Once the stream is INVALID,
		/// every bounds property and Seek throws.
		/// </summary>
		private void SetInfo()
		{
			if( readStatus == FrameStreamStatus.INVALID ) throw new Exception( "Station does not exist.  The stream is invalid" );
			if( streamInfoTimeStamp > DateTime.Now.AddMinutes( -1 ) ) return;
			streamInfo = station.RelayerInstance.GetFrameStreamInfo( station.Network, station.CallSign );
			if( streamInfo == null )
			{
				readStatus = FrameStreamStatus.INVALID;
				throw new Exception( "Station does not exist.  The stream is invalid" );
			}
			// When the stream's start has moved past the current number position, both positions
			// jump to the new start.
			if( numberPosition < streamInfo.frameStreamStartNumber ) {
				numberPosition = streamInfo.frameStreamStartNumber;
				timePosition = streamInfo.frameStreamStartTime;
			}
		}
	}

	public enum StationStatus
	{
		ONLINE,
		OFFLINE,
	}
	public delegate void OnFrameEventHandler( byte[] rawFrame );
	public delegate void OnFrameEventHandler2( Station station, byte[] rawFrame );
	public delegate void OnStatusChangedHandler( StationStatus status, Station station );

	/// <summary>
	/// One relayer station. Frame subscriptions run a background polling thread, and Status is
	/// updated by that thread.
	/// </summary>
	public class Station : IComparable
	{
		//Radio Relayer Station data:

		//Members
		private RadioRelayer relayer = null;
		private string callSign;
		private double frequency;
		private string region;
		private string network;
		private string rrURL;
		/// <summary>
		/// Starts ONLINE, so no status event fires until the first OFFLINE.
		/// </summary>
		private StationStatus currentStatus = StationStatus.ONLINE;
		private bool badFrames = false;
		private event OnFrameEventHandler onFrame;
		private event OnFrameEventHandler2 onFrame2;
		public event OnStatusChangedHandler OnStatusChanged;

		public event OnFrameEventHandler OnFrame
		{
			// Starts the worker, or keeps a stopping one running, before adding the handler.
			add { AddHandler(); onFrame += value; }
			remove { onFrame -= value; RemoveHandler(); }
		}

		public event OnFrameEventHandler2 OnFrame2
		{
			add { AddHandler(); onFrame2 += value; }
			remove { onFrame2 -= value; RemoveHandler(); }
		}

		private void AddHandler()
		{
			// A worker that is stopping but has not yet exited is kept running.
			if( !IsAlive ) Start();
			else Run = true;
		}

		private void RemoveHandler()
		{
			// The worker is stopped only after the last handler of both events is gone.
			if( onFrame == null && onFrame2 == null ) Stop();
		}

		//Worker Thread
		private bool Run = false;
		private Thread FrameWriterWorker = null;
		private AutoResetEvent stopEvent = new AutoResetEvent(false);
		/// <summary>
		/// Polling interval in seconds, used as the wait between relayer calls.
		/// </summary>
		private int SleepTime = MIN_SLEEP_TIME;
		const int MIN_SLEEP_TIME = 10;
		const int MAX_SLEEP_TIME = 113;
		/// <summary>
		/// Written to both ends of every substitute frame made by GetBadFrame.
		/// </summary>
		private byte[] cookie = new byte[]{ 0x0B, 0x0A, 0x0A, 0x0D, 0x0F, 0x00, 0x00, 0x0D };

		internal Station( string c, string r, double f, string n, string rr )
		{
			callSign = c; region = r; frequency = f; network = n; rrURL = rr;
		}

		public string CallSign
		{
			get { return callSign; }
		}

		public string Region
		{
			get { return region; }
		}

		public double Frequency
		{
			get { return frequency; }
		}

		public StationStatus Status
		{
			get { return currentStatus; }
		}

		public bool SendBadFrames
		{
			get { return badFrames; }
			set { badFrames = value; }
		}

		internal string Network { get { return network; } }

		internal string RelayerURL { get { return rrURL; } }

		/// <summary>
		/// Created on first use and then shared by the worker thread and by every FrameStream on
		/// this station.
		/// </summary>
		internal RadioRelayer RelayerInstance
		{
			get
			{ 
				if( relayer == null )
				{
					relayer = new RadioRelayer();
					relayer.Url = rrURL;
				}
				return relayer;
			}
		}

		/// <summary>
		/// The thread is a background thread, so it does not keep the process alive.
		/// </summary>
		private void Start()
		{
			FrameWriterWorker = new Thread( new ThreadStart( Worker ) );
			FrameWriterWorker.IsBackground = true;
			FrameWriterWorker.Name = network + " " + callSign + " FrameWriter Thread";
			if( FrameWriterWorker != null )
			{
				Run = true;
				FrameWriterWorker.Start();
			}
		}

		/// <summary>
		/// Signalling the event wakes the worker from its wait at once. The worker then sees Run is
		/// false and exits.
		/// </summary>
		private void Stop()
		{
			Run = false;
			stopEvent.Set();
		}

		private bool IsAlive
		{
			get
			{
				if( FrameWriterWorker == null ) return false;
				else return FrameWriterWorker.IsAlive;
			}
		}

		/// <summary>
		/// OnFrame2 subscribers are called before OnFrame subscribers, on the worker thread.
		/// </summary>
		private void InternalOnFrame( byte[] frame )
		{
			if( onFrame2 != null ) onFrame2( this, frame );
			if( onFrame != null ) onFrame( frame );
		}

		/// <summary>
		/// Raises OnStatusChanged only on an actual change, so repeated offline polls report once.
		/// </summary>
		private void SetStatus( StationStatus newStatus )
		{
			if( currentStatus != newStatus )
			{
				currentStatus = newStatus;
				if( OnStatusChanged != null ) OnStatusChanged( currentStatus, this );
			}
		}

		/// <summary>
		/// Polls in a loop. While seek is true it asks for a sync frame, then it reads numbered
		/// frames from one past the last good frame. Any failure or TOO_OLD resets to seeking.
		/// </summary>
		private void Worker()
		{
			DateTime start = DateTime.Today;
			UInt32 thisFrame = 0;
			bool seek = true;
			bool resend = false;
			bool getNewSyncFrame = true;
			int countMissing = 0;
			int switchCount = 0;
			while( Run )
			{
				// The wait is SleepTime seconds unless Stop signals earlier.
				stopEvent.WaitOne( new TimeSpan( 0, 0, SleepTime ), false );
				if( !Run )
				{
					break;
				}
				try
				{
					Frame frame = null;
					if( seek ) frame = RelayerInstance.GetSyncFrame( Network, CallSign );
					else
					{
						if( getNewSyncFrame ) getNewSyncFrame = false;
						try
						{
							frame = RelayerInstance.GetFrame( Network, CallSign, thisFrame );
						}
						catch
						{
							// A failed numbered fetch retries the same number after the next wait,
							// with status and interval unchanged.
							continue;
						}
					}
					// An unknown station slows polling to the maximum of 113 seconds until it
					// reappears.
					if( frame == null || frame.status == FRAME_STATUS.NO_STATION )
					{
						SetStatus( StationStatus.OFFLINE );
						SleepTime = MAX_SLEEP_TIME;
						continue;
					}
					SetStatus( StationStatus.ONLINE );
					
					SleepTime = MIN_SLEEP_TIME;
					Console.WriteLine(frame.status);
					switch( frame.status )
					{
						case FRAME_STATUS.NOT_READY: //no frames are ready to be read
							// NOT_READY counts toward the missing total only when frames are being
							// read by number.
							if( seek ) continue; //ignore a not ready on a sync frame
							countMissing++; //otherwise, we can only send what we have, which is nothing -- count the frame as missing
							continue;
						
						// With SendBadFrames, a random substitute frame is delivered in place of
						// the missing one and reading moves on. Without it, the worker
						// resynchronises.
						case FRAME_STATUS.MISSING: //an expected frame is missing
							if( badFrames )
							{
								frame.frameBytes = GetBadFrame();
								SleepTime = MIN_SLEEP_TIME;
								switchCount = 0;
							}
							else
							{
								SleepTime = MIN_SLEEP_TIME;
								thisFrame = 0;
								countMissing = 0;
								seek = true;
								switchCount = 0;
								continue;
							}
							break;
						
						case FRAME_STATUS.TOO_OLD:
							// The resend flag limits substitute reports to one burst until a GOOD
							// frame clears it.
							if( !resend ) //we havent already reported
							{
								resend = true;
								//the istation is obviously offline
								if( badFrames )
									//report some erroroneous frames
								{
									// This blocks the worker for up to 45 seconds, during which
									// Stop cannot take effect.
									for( int i=0; i<3; i++ )
									{
										if( onFrame != null || onFrame2 != null ) InternalOnFrame( GetBadFrame() );
										Thread.Sleep( new TimeSpan ( 0, 0, 15 ));
									}
								}
							}
							SleepTime = MIN_SLEEP_TIME;
							thisFrame = 0;
							countMissing = 0;
							seek = true;
							switchCount = 0;
							continue;
						
						case FRAME_STATUS.GOOD:
							resend = false;
							seek = false;
							break;
					}
					InternalOnFrame( frame.frameBytes );

					getNewSyncFrame = true;

					//We detect if the station needs to speed up or slow down by the number of
					//missing frames.
					if( countMissing < 1 )
					{
						// SleepTime was set to MIN_SLEEP_TIME above, so halving 10 gives 5, which
						// is clamped back to 10.
						SleepTime /= 2;
						if( SleepTime < MIN_SLEEP_TIME ) SleepTime = MIN_SLEEP_TIME;
						switchCount = 0;
					}
					else if( countMissing > 2 )
					{
						// For example, three not-ready polls give 10 * 3 / 2 = 15 seconds.
						int n = SleepTime * countMissing;
						SleepTime = n / 2;
						switchCount = 0;
					}
					else
					{
						// One or two missing polls nudge the counter down or up. Three net steps
						// change the interval by 10 percent rounded up, for example 10 to 11.
						if( countMissing == 2 ) switchCount ++;
						else switchCount --;
						if( switchCount == 3 )
						{
							SleepTime += (int) Math.Ceiling( SleepTime * 0.1 ); //make sure it gets bigger 
							switchCount = 0;
						}
						else if( switchCount == -3 )
						{
							SleepTime -= (int) Math.Ceiling( SleepTime * 0.1 ); //make sure it gets smaller
							switchCount = 0;
						}
					}
					countMissing = 0;
					// The next numbered read asks for the frame after the one just delivered.
					thisFrame = frame.frameNumber + 1;
				}
				catch( System.Exception )
				{
					// Any other failure is handled like TOO_OLD: one optional burst of substitute
					// frames, then a resync at the minimum interval.
					if( !resend ) //we havent already reported
					{
						resend = true;
						//the istation is obviously offline
						if( badFrames )
							//report some erroroneous frames
						{
							for( int i=0; i<3; i++ )
							{
								if( onFrame != null || onFrame2 != null ) InternalOnFrame( GetBadFrame() );
								Thread.Sleep( new TimeSpan ( 0, 0, 15 ));
							}
						}
					}
					SleepTime = MIN_SLEEP_TIME;
					thisFrame = 0;
					countMissing = 0;
					seek = true;
					switchCount = 0;
				}
			}
		}

		private byte[] GetBadFrame()
		{
			// Fills 163840 bytes with random data seeded from the clock, then writes the cookie
			// over the first and last cookie.Length bytes.
			byte[] frame = new byte[ 163840 ];
			Random r = new Random( (int) DateTime.Now.Ticks );
			r.NextBytes( frame );
			int i;
			for( i=0; i<cookie.Length; i++ )
			{
				frame[ i ] = cookie[ i ];
				frame[ frame.Length - cookie.Length + i ] = cookie[ i ];
			}
			return frame;
		}

		/// <summary>
		/// Ordering is by call sign, and a plain string is accepted so StationList can binary
		/// search by name. Any other type throws.
		/// </summary>
		public int CompareTo( object obj )
		{
			if( obj is string ) return callSign.CompareTo( (string) obj );
			else if( obj is Station ) return callSign.CompareTo( ((Station)obj).callSign );
			else throw new Exception( string.Format( "Invalid parameter {0}", obj.GetType().ToString() ) );
		}
	}
}
