/*
 * Declares a pop-up window type that takes all of its behaviour from PopUpBase.
 */
namespace View
{
    public class PopUpWindow : PopUpBase
    {
    }
}
