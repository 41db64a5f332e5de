/*
 * Blazor component that owns a message store on the cascaded EditContext and lets a parent push
 * field errors into it by property name, then clear them, notifying the context so validation
 * summaries redraw. Stored errors are cleared when validation is requested and, per field, when
 * that field changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;


namespace Zalbezo.Client.Data
{
  /// <summary>
  /// A source of validation messages.
  /// </summary>
  public class TimeLnValidation : ComponentBase
  {
    [CascadingParameter]
    private EditContext curCtx { get; set; }

    /// <summary>
    /// Created in OnInitialized; the null-conditional calls below do nothing before then.
    /// </summary>
    private ValidationMessageStore msgStore;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
      if (curCtx == null)
        throw new InvalidOperationException("TimeLnValidation requires a cascading parameter of type EditContext. For example, you can use TimeLnValidation inside an EditForm.");

      // Once we're initialized, we can set up the message store with the correct EditContext
      msgStore = new ValidationMessageStore(curCtx);

      curCtx.OnValidationRequested +=
      (sender, eventArgs) =>
      {
        msgStore.Clear();
        return;
      };

      curCtx.OnFieldChanged +=
      (sender, eventArgs) => msgStore.Clear(eventArgs.FieldIdentifier);

    }
    /// <summary>
    /// fehler-messages durchreichen
    /// </summary>
    /// <param name="errDict"></param>
    public void DisplayErrors(Dictionary<string, List<string>> errDict)
    {
      Console.WriteLine("DISPLAY ERRORS");
      if(curCtx != null) { 
      foreach (var err in errDict)
       msgStore?.Add(curCtx.Field(err.Key), err.Value);

      curCtx.NotifyValidationStateChanged();
      }
      
    }
    public void ClearErrors()
    {
        msgStore?.Clear();
      curCtx?.NotifyValidationStateChanged();
    }

    public void ClearErrors(string sf)
    {
      // The field is resolved through curCtx, so this overload needs an initialized context.
      msgStore?.Clear(curCtx.Field(sf));
      curCtx?.NotifyValidationStateChanged();
    }

  }
}
