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
			// The connection model is built before the window model, so the tools tree can hand
			// the connection provider to the tools that need it.
			Connection = new ConnectionModel();
			Window = new WindowModel(this);
		}

	}

}
