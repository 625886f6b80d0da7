using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BELTENIA
{
    public enum eTextStyleName
    {
        Standard
    }

    public static class ExtDatabase
    {
        /// <summary>
        /// 在模型空间添加单行文字，返回其 ObjectId. A style name the drawing lacks leaves the
        /// current style; any justification other than BaseLeft aligns the text on position.
        /// </summary>
        public static ObjectId AddDBText(Database db, string textString, string layer, double height, AttachmentPoint attachment, double rotation, double oblique, Point3d position, string textStyleName, double widthFactor)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBText text = new DBText();
                text.TextString = textString;
                text.Layer = layer;
                text.Height = height;
                text.Rotation = rotation;
                text.Oblique = oblique;
                text.WidthFactor = widthFactor;
                text.Position = position;
                text.Justify = attachment;
                if (attachment != AttachmentPoint.BaseLeft)
                    text.AlignmentPoint = position;
                TextStyleTable textStyles = (TextStyleTable)trans.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (textStyles.Has(textStyleName))
                    text.TextStyleId = textStyles[textStyleName];

                BlockTable blockTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                ObjectId id = modelSpace.AppendEntity(text);
                trans.AddNewlyCreatedDBObject(text, true);
                trans.Commit();
                return id;
            }
        }
    }
}
