namespace LorbeRel
{
	/// <summary>
	/// Interface that represents magic mirror external instance.
	/// </summary>
	public interface IMagicMirror
    {
		/// <summary>
		/// Gets the main user.
		/// </summary>
		/// <value>The main user.</value>
		Model.MMUser MainUser { get; }

		/// <summary>
		/// Gets the media manager.
		/// </summary>
		/// <value>The media manager.</value>
		IUserMediaManager MediaManager { get; }

		/// <summary>
		/// Gets/ sets the object factory.
		/// </summary>
		/// <value>The object factory.</value>
		IGlobalObjectFactory ObjectFactory { get; set; }

		/// <summary>
		/// Gets/ sets the data manager.
		/// </summary>
		/// <value>The data manager.</value>
		IScheduleDataManager DataManager { get; set; }

		/// <summary>
		/// Renews the user session by creating a new user data.
		/// </summary>
		void RenewUserSession();

		/// <summary>
		/// Renews the user session by creating a new user data and log the already taken photo session or not.
		/// </summary>
		/// <param name="logUsage">Log usage.</param>
		void RenewUserSession(bool logUsage);

		/// <summary>
		/// Renews the user session by creating a new user data and log the already taken photo session or not
		/// Set whether if the media manager should remove all the user media from memory
		/// </summary>
		/// <param name="logUsage">Log usage.</param>
		/// <param name="removeMedias">Remove medias.</param>
		void RenewUserSession(bool logUsage, bool removeMedias);

		/// <summary>
		/// Logs the usage.
		/// </summary>
		void LogUsage();
	}
}
