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
	}
}
