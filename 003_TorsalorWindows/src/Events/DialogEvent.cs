/*
 * Asks subscribers to show a dialog and returns the choice they write back into the shared
 * DialogModel.
 */
using Torsalor.Utilities;
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  // Dialog Event

  public class DialogEvent : PubSubEvent<DialogModel>
  {
    public DialogModelResult Publish(
        string title, string message,
        string primaryAction = null, string secondaryAction = null
    )
    {
      DialogModel dialog = new DialogModel(title, message, primaryAction, secondaryAction);
      Publish(dialog);

      DialogModelResult? result = dialog.Result;

      // If no subscriber set Result, the answer is Secondary when a secondary action was given,
      // and Primary otherwise.
      if (!result.HasValue)
      {
        return !secondaryAction.NullOrEmpty()
            ? DialogModelResult.Secondary
            : DialogModelResult.Primary;
      }

      return result.GetValueOrDefault();
    }
  }
}
