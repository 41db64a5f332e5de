/*
 * Blazor component that shows one generic error block whenever the cascaded EditContext holds
 * validation messages, either all of them or only those for Model. The block holds an icon and
 * fixed text rather than the messages, which are only written to the console. OnParametersSet
 * subscribes to the context's validation-state event so each change re-renders the component,
 * moving the subscription when a different context arrives, and Dispose removes it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zalbezo.Client.Data
{
  
/// <summary>
/// Summary of BFTimeline Validation errors
/// </summary>
public class TLnValidationSum : ComponentBase, IDisposable
  {
    private EditContext prevCtx;
    private readonly EventHandler<ValidationStateChangedEventArgs> _validationStateChangedHandler;

    [CascadingParameter]
    private EditContext curCtx { get; set; }

    /// <summary>
    /// Specifies the top-level model object for which messages should be displayed.
    /// </summary>
    [Parameter]
    public object Model { get; set; }

    /// <summary>
    /// Gets a collection of additional attributes that will be applied to the created element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    /// <summary>
    /// Constructs an instance of <see cref="TLnValidationSum"/>.
    /// </summary>
    public TLnValidationSum()
    {
      // Kept in a field so the same delegate can be unsubscribed later; a new lambda would not
      // match the subscribed one.
      _validationStateChangedHandler = (sender, eventArgs) => StateHasChanged();
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
      if (curCtx == null)
      {
        throw new InvalidOperationException($"{nameof(TLnValidationSum)} requires a cascading " +
            $"parameter of type {nameof(EditContext)}. For example, you can use {nameof(TLnValidationSum)} " +
            $"inside an {nameof(EditForm)}.");
      }

      // Subscribing only when the context changes keeps the handler from being added again on
      // every parameter update.
      if (curCtx != prevCtx)
      {
        DetachValidationStateChangedListener();
        curCtx.OnValidationStateChanged += _validationStateChangedHandler;
        prevCtx = curCtx;
      }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // If we were given a model, filter by it
      IEnumerable<string> messages =Model == null
              ? curCtx.GetValidationMessages()
              : curCtx.GetValidationMessages(new FieldIdentifier(Model, fieldName: string.Empty));
      // The block is opened on the first message only, so three messages still give one block;
      // later messages are just logged.
      bool isFirst = true;
      foreach (var message in messages)
      {
        Console.WriteLine("TLValSum:: "+message);
        if(isFirst)
        {
          isFirst = false;
          builder.OpenElement(0, "div");
          // Unmatched parameters go onto the outer div.
          builder.AddMultipleAttributes(1, AdditionalAttributes);
          builder.AddAttribute(2, "class", "validation-errors");
          builder.OpenElement(3, "div");
          builder.AddAttribute(4, "class", "validation-message");
          builder.OpenElement(5, "i");
          builder.AddAttribute(6, "class", "bi bi-x-circle-fill me-1");
          builder.CloseElement();
          builder.OpenElement(7, "div");
          builder.AddAttribute(8, "class", "validation-text");
          builder.AddContent(9, "Eingabe");
          builder.CloseElement();
          builder.CloseElement();
        }
      }
      // Closes the outer div only when it was opened; with no messages nothing is rendered.
      if(!isFirst) builder.CloseElement();
    }

    /// <inheritdoc />
    protected virtual void Dispose(bool disposing)
    {
    }

    void IDisposable.Dispose()
    {
      DetachValidationStateChangedListener();
      Dispose(true);
    }

    /// <summary>
    /// Removes the handler from the last subscribed context; does nothing before the first
    /// subscription, when prevCtx is null.
    /// </summary>
    private void DetachValidationStateChangedListener()
    {
      if (prevCtx != null)
      {
        prevCtx.OnValidationStateChanged -= _validationStateChangedHandler;
      }
    }
  }
}
