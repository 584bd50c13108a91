using Obbelix.Helpers;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.Model.Interactions;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Obbelix.Software.DeviceAdjuster.Model.Main
{

	/// <summary>
	/// Represents window tabs (sources) Model.
	/// </summary>
	internal sealed class TabsModel : BaseViewModel
	{

		private readonly IList<IInteractionConsole> consoles;

		private readonly InteractionConsoleShowClockSource source;



		/// <summary>
		/// Gets selectable consoles.
		/// </summary>
		public IEnumerable<IInteractionConsole> Consoles { get { return consoles; } }

		/// <summary>
		/// Gets/sets selected console.
		/// </summary>
		public IInteractionConsole SelectedConsole { get { return source.SelectedConsole; } set { source.SelectedConsole = value; } }



		/// <summary>
		/// Initializes a new instance of <see cref="TabsModel"/> class.
		/// </summary>
		public TabsModel()
		{
			source = new InteractionConsoleShowClockSource();
			source.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "SelectedConsole") { DoPropertyChanged(e.PropertyName); }
			};

			consoles = new System.Collections.ObjectModel.ObservableCollection<IInteractionConsole>();
		}


		/// <summary>
		/// Rebuilds all consoles.
		/// </summary>
		/// <param name="newConsoles">New consoles collecton.</param>
		public void Rebuild(IEnumerable<IInteractionConsole> newConsoles)
		{
			// Only the factory of the old selection survives the rebuild. Clearing the selection
			// first means no disposed console stays selected.
			var selected = SelectedConsole;
			SelectedConsole = null;

			foreach (var item in consoles)
			{
				// Each old console is detached before it is disposed, mirroring OnAttached below,
				// so a console never runs its teardown while still attached.
				item.OnDetached();
				item.Dispose();
			}
			consoles.Clear();

			// Pending UI work for the removed consoles is processed before the new ones are added.
			AppHelper.DoEvents();

			consoles.AddSafe(newConsoles);

			foreach (var item in Consoles) { item.OnAttached(); }
			// A console counts as the same when its SourceFactory is equal. If none matches, or
			// nothing was selected, the first console is used, or null when the list is empty.
			if (selected != null) { selected = consoles.FirstOrDefault(c => c.SourceFactory.Equals(selected.SourceFactory)); }

			SelectedConsole = selected ?? consoles.FirstOrDefault();
		}

	}

}
