using UnityEngine;
namespace DomeShift{
internal sealed partial class DomeHud
{
/// <summary>
/// Bounds run from world min to max, so the top left corner on the canvas is (xMin, z max). A name
/// wider than the region, at about .6 of the font size a character, drops to longRegionLabel.
/// </summary>
private void DrawMapRegion(Rect floor,MapRegion region,bool current)
{Vector2 topLeft=WorldPoint(floor,region.Bounds.xMin,region.Bounds.yMax),bottomRight=WorldPoint(floor,region.Bounds.xMax,region.Bounds.yMin);Rect area=Rect.MinMaxRect(topLeft.x,topLeft.y,bottomRight.x,bottomRight.y);
Fill(area,region.Color);Stroke(area,current?Ink:Border);if(current)Stroke(new Rect(area.x+1,area.y+1,area.width-2,area.height-2),Mint);
string name=DomeEnvironment.RegionName(region.Region);GUIStyle style=name.Length*regionLabel.fontSize*.6f>area.width-16?longRegionLabel:regionLabel;Label(area,name,style,MapGround);
if(region.FilmTour)Fill(new Rect(area.x+6,area.y+6,12,3),Amber);}
}
}
