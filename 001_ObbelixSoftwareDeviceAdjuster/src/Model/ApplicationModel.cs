using Obbelix.Software.DeviceAdjuster.Model.Main;
namespace Obbelix.Software.DeviceAdjuster.Model
{

	/// <summary>
	/// Represents main application model.
	/// </summary>
	internal sealed class ApplicationModel
	{

		private ConnectionModel _connection;
		private WindowModel _window;


		/// <summary>
		/// Gets connection model.
		/// </summary>
		public ConnectionModel Connection { get { return _connection; } private set { _connection = value; } }

		/// <summary>
		/// Gets window model.
		/// </summary>
		public WindowModel Window { get { return _window; } private set { _window = value; } }


		/// <summary>
		/// Initializes a new instance of <see cref="ApplicationModel"/> class.
		/// </summary>
		public ApplicationModel()
		{
			// The window model is built before the connection model, so it must not read
			// Connection while it is being constructed; at that moment the property is still null.
			Window = new WindowModel(this);
			Connection = new ConnectionModel();
		}

	}

}
