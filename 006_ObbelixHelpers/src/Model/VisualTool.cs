/*
 * Base for tools with a required header and an interaction source. The source reads the derived
 * InteractionFactories property each time its Factories are requested, so it reflects the tool's
 * current factories.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
  public abstract class VisualTool : IVisualTool
  {
    #region Nested Types

    private sealed class InteractionSourceImpl : IInteractionSource
    {
      readonly VisualTool tool;

      public InteractionSourceImpl(VisualTool tool)
      {
        if (tool == null)
          throw new ArgumentNullException("tool");

        this.tool = tool;
      }

      public IEnumerable<IInteractionFactory> Factories
      {
        get { return tool.InteractionFactories; }
      }
    }

    #endregion

    protected VisualTool(IIconicHeader header)
    {
      if (header == null)
        throw new ArgumentNullException("header");

      Header = header;
      // The source only keeps a reference here. InteractionFactories is not read during
      // construction, so derived fields need not be ready yet.
      InteractionSource = new InteractionSourceImpl(this);
    }

    protected abstract IEnumerable<IInteractionFactory> InteractionFactories { get; }

    #region IVisualTool

    public IIconicHeader Header { get; private set; }
    public IInteractionSource InteractionSource { get; private set; }

    #endregion
  }
}
