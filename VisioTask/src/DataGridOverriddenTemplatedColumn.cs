using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VisioTask
{
    /// <summary>
    /// Template column of the recycle bin grids that puts the row's type icon
    /// (RecycleTypeToTypeImageConverter) in front of the content of its CellTemplate.
    /// </summary>
    public class DataGridOverriddenTemplatedColumn : DataGridTemplateColumn
    {
        private static readonly RecycleTypeToTypeImageConverter typeImageConverter = new RecycleTypeToTypeImageConverter();

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement content = base.GenerateElement(cell, dataItem);
            if (!(dataItem is RecycleData))
            {
                return content;
            }
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            Image image = new Image();
            image.Width = 16;
            image.Height = 16;
            image.Margin = new Thickness(0, 0, 4, 0);
            image.Source = (ImageSource)typeImageConverter.Convert(dataItem, typeof(ImageSource), null, CultureInfo.CurrentCulture);
            panel.Children.Add(image);
            panel.Children.Add(content);
            return panel;
        }
    }
}
