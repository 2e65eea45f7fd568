/*
 * Interface with one method that receives a TabControl and its DrawItemEventArgs; implementers
 * supply the drawing.
 */
using System.Windows.Forms;
namespace ManagerCenter.Data
{
    public interface ITabControlDrawItem
    {
        /// <summary>
        /// TabControl 重绘TabPage方法
        /// </summary>
        void TabControl_DrawItem(TabControl tabcontrol, DrawItemEventArgs e);
        
    }

}
