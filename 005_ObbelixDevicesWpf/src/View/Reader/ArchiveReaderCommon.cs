using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Obbelix.Connections;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.View.Reader.Internal;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Table;
using Obbelix.Wpf;

namespace Obbelix.Devices.Wpf.View.Reader
{
	/// <summary>
	/// Process-wide set of parameter ids; every reader view in the process shares the same
	/// instance, so what one adds another sees.
	/// </summary>
	public static class ArchiveReaderCommon
	{
		public static readonly HashSet<Guid> DeselectedParams = new HashSet<Guid>();

		/// <summary>
		/// Keeps the set in step with a reader's selection: a parameter the user unchecks is
		/// remembered, one he checks is forgotten.
		/// </summary>
		internal static void Remember(HashSet<Guid> deselected, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
			foreach (ParamDataInfo parameter in args.NewItems ?? Array.Empty<ParamDataInfo>())
				deselected.Remove(parameter.Id);
			foreach (ParamDataInfo parameter in args.OldItems ?? Array.Empty<ParamDataInfo>())
				deselected.Add(parameter.Id);
		}
	}

	/// <summary>
	/// Parameter ids the user unchecked in the currents reader (the program keeps them in its settings).
	/// </summary>
	public static class CurrentsReaderCommon
	{
		public static readonly HashSet<Guid> DeselectedParams = new HashSet<Guid>();
	}
}
