/*
 * Acts as one shared registry through which other code reaches the program's managers: device,
 * tracking, capture, sharing, printing, sound, navigation, database, network and others. Most
 * managers are stored by whichever code assigns the matching property, and read back later through
 * the static Instance. Application, LayoutManager and ESLManager are not stored here; they are
 * looked up on each read. Managers must be assigned before they are read, since every stored slot
 * starts as null.
 */
using System;
using MMDispenser;
using Newtonsoft.Json;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.Video;

#pragma warning disable 618

namespace LorbeRel
{
	/// <summary>
	/// Implements IDorvaRoInterop, so callers that use Instance see only the members that interface
	/// declares, not this concrete class.
	/// </summary>
	public class DorvaRoInterop : IDorvaRoInterop
	{
		/// <summary>
		/// Holds the shared object returned by Instance. The constructor and Awake both write to
		/// it, and the Instance getter can write to it as well.
		/// </summary>
		private static IDorvaRoInterop _instance;

		public static IDorvaRoInterop Instance {
			get {
				// A new object is built only when nothing has set the field yet. Its constructor
				// already assigns _instance, so the assignment here stores the same reference
				// again.
				if (_instance == null) {
					_instance = new DorvaRoInterop();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Every construction overwrites the shared instance, so a later new DorvaRoInterop()
		/// replaces what Instance returns. Managers registered on the earlier object are then no
		/// longer reachable through Instance.
		/// </summary>
		public DorvaRoInterop()
		{
			_instance = this;
		}

		/// <summary>
		/// Points the shared instance at this object, in the same way the constructor does.
		/// </summary>
		private void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// Every stored manager follows this pattern: a private field with a plain getter and
		/// setter. Assigning null clears the slot, and a new assignment replaces the previous
		/// manager without any notice to it.
		/// </summary>
		private IDeviceManager _device;
		public IDeviceManager Device {
			get {
				return _device;
			}
			set {
				_device = value;
			}
		}

		private IKinectManager _kinectManager;
		public IKinectManager KinectManager {
			get {
				return _kinectManager;
			}
			set {
				_kinectManager = value;
			}
		}

		private IFaceTrackingManager _faceTrackingManager;
		public IFaceTrackingManager FaceTrackingManager {
			get {
				return _faceTrackingManager;
			}
			set {
				_faceTrackingManager = value;
			}
		}

		private IBackgroundRemovalManager _backgroundRemovalManager;
		public IBackgroundRemovalManager BackgroundRemovalManager {
			get {
				return _backgroundRemovalManager;
			}
			set {
				_backgroundRemovalManager = value;
			}
		}

		private IVulplexWebManager _vulplexManager;
		public IVulplexWebManager VulplexManager {
			get {
				return _vulplexManager;
			}
			set {
				_vulplexManager = value;
			}
		}

		[Obsolete]
		public MMApplication _application;

		/// <summary>
		/// Reads MMApplication.Instance on every access and ignores _application. Setting the
		/// obsolete field therefore does not change what Application returns.
		/// </summary>
		public IMMApplication Application { get { return MMApplication.Instance; } }

		private IMMPipeControl _mmPipeControl;
		public IMMPipeControl MMPipeControl {
			get {
				return _mmPipeControl;
			}
			set {
				_mmPipeControl = value;
			}
		}

		private ISharingManager _sharingManager;
		public ISharingManager SharingManager {
			get {
				return _sharingManager;
			}
			set {
				_sharingManager = value;
			}
		}

		private IPrintingManager _printingManager;
		public IPrintingManager PrintingManager {
			get {
				return _printingManager;
			}
			set {
				_printingManager = value;
			}
		}

		private IUserSizeManager _userSizeManager;
		public IUserSizeManager UserSizeManager {
			get {
				return _userSizeManager;
			}
			set {
				_userSizeManager = value;
			}
		}

		private IDlibFaceTrackingManager _dlibFaceTrackingManager;
		public IDlibFaceTrackingManager DlibFaceTrackingManager {
			get {
				return _dlibFaceTrackingManager;
			}
			set {
				_dlibFaceTrackingManager = value;
			}
		}

		private ICaptureFromCamera _captureFromCamera;
		public ICaptureFromCamera CaptureFromCamera {
			get {
				return _captureFromCamera;
			}
			set {
				_captureFromCamera = value;
			}
		}

		private ICaptureBase _captureBase;
		public ICaptureBase CaptureBase {
			get {
				return _captureBase;
			}
			set {
				_captureBase = value;
			}
		}

		private ISoundManager _soundManager;
		public ISoundManager SoundManager {
			get {
				return _soundManager;
			}
			set {
				_soundManager = value;
			}
		}

		private IWayFindingManager _wayFindingManager;
		public IWayFindingManager WayFindingManager {
			get {
				return _wayFindingManager;
			}
			set {
				_wayFindingManager = value;
			}
		}

		private IModAssetManager _modAssetManager;
		public IModAssetManager ModAssetManager {
			get {
				return _modAssetManager;
			}
			set {
				_modAssetManager = value;
			}
		}

		private IParticleModAssetManager _particleModAssetManager;
		public IParticleModAssetManager ParticleModAssetManager {
			get {
				return _particleModAssetManager;
			}
			set {
				_particleModAssetManager = value;
			}
		}

		private ICustomModAssetManager _customModAssetManager;
		public ICustomModAssetManager CustomModAssetManager {
			get {
				return _customModAssetManager;
			}
			set {
				_customModAssetManager = value;
			}
		}

		private IDSLRManager _dslrManager;
		public IDSLRManager DSLRManager {
			get {
				return _dslrManager;
			}
			set {
				_dslrManager = value;
			}
		}

		private ICaptureManager _captureManager;
		public ICaptureManager CaptureManager {
			get {
				return _captureManager;
			}
			set {
				_captureManager = value;
			}
		}

		private IPulsarListener _pulsarListener;
		public IPulsarListener PulsarListener {
			get {
				return _pulsarListener;
			}
			set {
				_pulsarListener = value;
			}
		}

		private IDistanceManager _distanceManager;
		public IDistanceManager DistanceManager {
			get {
				return _distanceManager;
			}
			set {
				_distanceManager = value;
			}
		}

		private IAllGameObjectLoaded _allGameObjectLoaded;
		public IAllGameObjectLoaded AllGameObjectLoaded {
			get {
				return _allGameObjectLoaded;
			}
			set {
				_allGameObjectLoaded = value;
			}
		}

		private IPopupInfoManager _popupInfoManager;
		public IPopupInfoManager PopupInfoManager {
			get {
				return _popupInfoManager;
			}
			set {
				_popupInfoManager = value;
			}
		}

		private INavigationManager _navigationManager;
		public INavigationManager NavigationManager {
			get {
				return _navigationManager;
			}
			set {
				_navigationManager = value;
			}
		}

		/// <summary>
		/// LayoutManager and ESLManager have no backing field and no setter. Each read asks
		/// ManagerBehaviour for its current instance of that type, so they cannot be assigned
		/// through this class.
		/// </summary>
		public ILayoutManager LayoutManager { get { return ManagerBehaviour<LayoutManager>.Instance; } }
		public IESLManager ESLManager { get { return ManagerBehaviour<ESLManager>.Instance; } }

		private ISmileDetector _smileDetector;
		public ISmileDetector SmileDetector {
			get {
				return _smileDetector;
			}
			set {
				_smileDetector = value;
			}
		}

		/// <summary>
		/// A read before any assignment returns null, just as it does for the other stored
		/// managers.
		/// </summary>
		private IDatabaseManager _databaseManager;
		public IDatabaseManager DatabaseManager {
			get {
				return _databaseManager;
			}
			set {
				_databaseManager = value;
			}
		}

		/// <summary>
		/// Same plain storage as the slots above. The registry does not check or build the mobile
		/// command manager.
		/// </summary>
		private IMobileCommandManager _mobileCommandManager;
		public IMobileCommandManager MobileCommandManager {
			get {
				return _mobileCommandManager;
			}

			set {
				_mobileCommandManager = value;
			}
		}

		/// <summary>
		/// Like the other stored slots, this one keeps only the latest assigned network manager.
		/// </summary>
		private INetworkManager _networkManager;
		public INetworkManager NetworkManager {
			get {
				return _networkManager;
			}

			set {
				_networkManager = value;
			}
		}
	}
}
