/*
 * A message whose only content is a busy flag.
 */
namespace LanreRel.Main
{
    public class NotifyBusyStatusMessage
    {
        public bool IsBusy { get; set; }
    }
}
