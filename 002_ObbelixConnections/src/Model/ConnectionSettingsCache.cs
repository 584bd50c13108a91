using System;
using System.Collections.Generic;

namespace Obbelix.Connections.Model {
	/// <summary>
	/// Settings saved by each service under its own key; Load returns the values in the order
	/// they were saved.
	/// </summary>
	public sealed class ConnectionSettingsCache {
		readonly Dictionary<Type, object[]> values = new Dictionary<Type, object[]>();

		public void Save(Type key, params object[] values) {
			if (key == null)
				throw new ArgumentNullException("key");
			this.values[key] = values;
		}

		public object[] Load(Type key) {
			if (key == null)
				throw new ArgumentNullException("key");
			return values[key];
		}
	}
}
