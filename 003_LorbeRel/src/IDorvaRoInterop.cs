namespace LorbeRel
{
    /// <summary>
    /// Central access to the SDK managers. Most properties are settable, so any of them may be null
    /// until assigned. ESLManager, Application, NavigationManager and LayoutManager are get-only
    /// and cannot be replaced through this interface.
    /// </summary>
    public interface IDorvaRoInterop
    {
		/// <summary>
		/// The instance of KinectManager.
		/// </summary>
		IKinectManager KinectManager { get; set; }

		/// <summary>
		/// The instance of ESLManager.
		/// </summary>
		IESLManager ESLManager { get; }
		IDeviceManager Device { get; set; }

		/// <summary>
		/// The instance of Facetracking manager.
		/// </summary>
		IFaceTrackingManager FaceTrackingManager { get; set; }

		/// <summary>
		/// The instance of Background removal manager.
		/// </summary>
		IBackgroundRemovalManager BackgroundRemovalManager { get; set; }

		/// <summary>
		/// The instance of Vulplex web manager
		/// </summary>
		IVulplexWebManager VulplexManager { get; set; }

		/// <summary>
		/// The instance of application model
		/// </summary>
		IMMApplication Application { get; }

		/// <summary>
		/// The instance of pipe control manager
		/// </summary>
		IMMPipeControl MMPipeControl { get; set; }

		/// <summary>
		/// The instance of sharing manager
		/// </summary>
		ISharingManager SharingManager { get; set; }

		/// <summary>
		/// The instance of printing manager
		/// </summary>
		IPrintingManager PrintingManager { get; set; }

		/// <summary>
		/// The instance of user size manager
		/// </summary>
		IUserSizeManager UserSizeManager { get; set; }

		/// <summary>
		/// The instance of dlib faceTracking manager
		/// </summary>
		IDlibFaceTrackingManager DlibFaceTrackingManager { get; set; }

		/// <summary>
		/// AVProVedioCapture interface instance
		/// </summary>
		/// <value>The capture from camera.</value>
		RenderHeads.Media.AVProMovieCapture.ICaptureFromCamera CaptureFromCamera { get; set; }

		/// <summary>
		/// AVProVedio interface instance
		/// </summary>
		/// <value>The capture from camera.</value>
		RenderHeads.Media.AVProMovieCapture.ICaptureBase CaptureBase { get; set; }

		/// <summary>
		/// The instance of sound manager
		/// </summary>
		/// <value>The sound.</value>
		ISoundManager SoundManager { get; set; }

		/// <summary>
		/// The instance of way finding manager
		/// </summary>
		/// <value>The way.</value>
		IWayFindingManager WayFindingManager { get; set; }

		/// <summary>
		/// The instance of mod asset manager
		/// </summary>
		IModAssetManager ModAssetManager { get; set; }

		/// <summary>
		/// The instance of particle media asset manager
		/// </summary>
		IParticleModAssetManager ParticleModAssetManager { get; set; }

		/// <summary>
		/// The instance of custom mod asset manager
		/// </summary>
		ICustomModAssetManager CustomModAssetManager { get; set; }

		/// <summary>
		/// The instance of CaptureManager.
		/// </summary>
		ICaptureManager CaptureManager { get; set; }

		/// <summary>
		/// The instance of PulsarListener.
		/// </summary>
		IPulsarListener PulsarListener { get; set; }

		/// <summary>
		/// The instance of DistanceManager.
		/// </summary>
		IDistanceManager DistanceManager { get; set; }

		/// <summary>
		/// The instance of AllGameObjectLoaded.
		/// </summary>
		IAllGameObjectLoaded AllGameObjectLoaded { get; set; }

		/// <summary>
		/// The instance of NavigationManager.
		/// </summary>
		INavigationManager NavigationManager { get; }

		/// <summary>
		/// The instance of DSLRManager.
		/// </summary>
		IDSLRManager DSLRManager { get; set; }

		/// <summary>
        /// Gets the Layout manager instance
        /// </summary>
        ILayoutManager LayoutManager { get; }

		/// <summary>
		/// Gets the PopUp Manager instance
		/// </summary>
		/// <value>The PopUp Manager instance.</value>
		IPopupInfoManager PopupInfoManager { get; set; }

		/// <summary>
		/// The instance of smile detection manager.
		/// </summary>
		/// <value>The smile detector.</value>
		ISmileDetector SmileDetector { get; set; }

		/// <summary>
		/// The instance of database manager.
		/// </summary>
		IDatabaseManager DatabaseManager { get; set; }

		/// <summary>
		/// Gets the MobileCommandManager.
		/// </summary>
		IMobileCommandManager MobileCommandManager { get; set; }

		/// <summary>
		/// The instance of NetworkManager.
		/// </summary>
		INetworkManager NetworkManager { get; set; }
    }
}
