// Stand-in for PowerPoint's object model: the Office core types that the program uses. PowerPoint
// and COM are not on this machine; see README.md.
namespace Microsoft.Office.Core
{
	public enum MsoTriState { msoFalse, msoTrue }

	public enum MsoTextOrientation { msoTextOrientationHorizontal }

	public enum MsoAutoShapeType
	{
		msoShapeRectangle, msoShapeRoundedRectangle, msoShapeOval, msoShapeDiamond,
		msoShapeIsoscelesTriangle, msoShapeRightArrow
	}

	public enum MsoLineDashStyle { msoLineSolid, msoLineDash, msoLineDashDot }

	public enum MsoShapeType { msoAutoShape, msoLine, msoPicture, msoTable, msoTextBox }

	// Only its type is used, to find this assembly.
	public class CommandBarsClass
	{
	}
}
