/*
 * An interaction action couples a command with its appearance and its nested appearance groups.
 * InteractionActionFactory creates them. Its Allocate first asks canExecute about the context and
 * returns null if it refuses. Otherwise ActionImpl builds a command whose execute and can-execute
 * delegates run against that same context, plus an appearance built from the factory's current
 * header, importance and break group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Obbelix.Helpers.Commands;

namespace Obbelix.Helpers.Model.Interactions
{
  public class InteractionAction : Interaction, IInteractionAction
  {
    public InteractionAction(IInteractionFactory sourceFactory, ICommand command, IInteractionActionAppearance appearance, IEnumerable<IInteractionActionAppearance> nestedGroups)
      : base(sourceFactory)
    {
      if (command == null)
        throw new System.ArgumentNullException("command");

      if (appearance == null)
        throw new System.ArgumentNullException("appearance");

      Command = command;
      Appearance = appearance;
      // The nested groups are copied into an array, so later changes to the passed sequence do not
      // reach this action. A null sequence makes ToArray throw.
      NestedGroups = DataHelper.AsReadOnly(nestedGroups.ToArray());
    }

    /// <summary>
    /// Wraps the plain delegate in a RelayCommand, with null as its second argument.
    /// </summary>
    public InteractionAction(IInteractionFactory sourceFactory, Action action, IInteractionActionAppearance appearance, IEnumerable<IInteractionActionAppearance> nestedGroups)
      : this(sourceFactory, new RelayCommand(action, null), appearance, nestedGroups)
    {

    }

    #region IInteractionAction
    public ICommand Command { get; private set; }
    public IInteractionActionAppearance Appearance { get; private set; }
    public IList<IInteractionActionAppearance> NestedGroups { get; private set; }
    #endregion
  }

  public sealed class InteractionActionFactory : InteractionFactory
  {
    #region Nested Types

    public delegate void Execute(IList<object> context);
    public delegate bool CanExecute(IList<object> context);

    private sealed class ActionImpl : InteractionAction
    {
      /// <summary>
      /// IsImportant and BreakGroup are read when the action is created, so changing them on the
      /// factory later affects only actions allocated afterwards.
      /// </summary>
      public ActionImpl(InteractionActionFactory parent, IList<object> context)
        : base(parent,
          new RelayCommand(() => parent.execute(context), () => parent.canExecute(context)),
          new InteractionActionAppearance(parent.Header, parent.IsImportant, parent.BreakGroup),
          parent.NestedGroups)
      {
        if (context == null)
          throw new ArgumentNullException("context");
      }
    }

    #endregion

    readonly Execute execute;
    readonly CanExecute canExecute;

    public InteractionActionFactory(
      IInteractionInfo info, IIconicHeader header,
      Execute execute, CanExecute canExecute = null, object equalComparer = null)
      : base(info, equalComparer)
    {
      if (header == null)
        throw new ArgumentNullException("header");

      if (execute == null)
        throw new ArgumentNullException("execute");

      // The info must describe a type assignable to IInteractionAction, otherwise
      // ArgumentOutOfRangeException is thrown.
      if (typeof(IInteractionAction).IsAssignableFrom(info.InstanceType) == false)
        throw new ArgumentOutOfRangeException("info");

      // Without a predicate, every context is accepted.
      if (canExecute == null)
        canExecute = (ctx) => true;

      Header = header;
      this.execute = execute;
      this.canExecute = canExecute;
      NestedGroups = new List<IInteractionActionAppearance>();
    }

    protected override IInteraction Allocate(params object[] context)
    {
      // canExecute is consulted here at allocation time, and again by the command each time the
      // command is queried.
      if (!canExecute(context))
        return null;
      return new ActionImpl(this, context);
    }

    #region IInteractionActionAppearance
    public IIconicHeader Header { get; private set; }

    public bool IsImportant { get; set; }


    public object BreakGroup { get; set; }
    #endregion

    #region INestedGroupedActionAppearance
    public IList<IInteractionActionAppearance> NestedGroups { get; private set; }
    #endregion
  }
}
