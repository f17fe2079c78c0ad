// Stands in for the table widget package that BodyRect belongs to (not that package): it lays nothing out.
namespace LORMETRO.Widgets.Table
{
    public class Table : UnityEngine.MonoBehaviour
    {
        /// <summary>Asks for the layout to be redone later; with no layout here there is nothing to redo.</summary>
        public void DirtyLater() { }
    }
}
