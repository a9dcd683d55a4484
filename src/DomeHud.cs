/*
 * Draws the game's whole heads-up display with Unity's immediate-mode GUI, reading every value
 * from a DomeGame and calling its methods when a control is clicked. Draw scales a virtual canvas
 * to the screen, then shows either the title screen or the gameplay HUD, with the map or a shift
 * card drawn on top. Every shape comes from Fill and Stroke, which tint Texture2D.whiteTexture,
 * and all text goes through Label; each restores the GUI colour it changed. Buttons paint their
 * look first and then lay an invisible GUI.Button over the same rectangle to catch the click. The
 * only state kept between calls is the cached clock string.
 */
using UnityEngine;
namespace DomeShift{
internal sealed partial class DomeHud
{private readonly struct MapRegion{public readonly DomeRegion Region;public readonly Rect Bounds;public readonly Color Color;public readonly bool FilmTour;public MapRegion(DomeRegion region,Rect bounds,Color color,bool filmTour=false){Region=region;Bounds=bounds;Color=color;FilmTour=filmTour;}}
/// <summary>
/// Selects the glyph DrawMapPin draws: an outlined square with a dot, a solid square, or a plus
/// sign.
/// </summary>
private enum PinKind{Station,Spare,Airlock}
/// <summary>
/// Shadow and Overlay are partly transparent, with alpha 84 and 139 out of 255, so the content
/// behind them still shows through.
/// </summary>
private static readonly Color Panel=new Color32(18,30,29,248),Inset=new Color32(29,44,41,255),Border=new Color32(62,85,77,255),Ink=new Color32(240,243,222,255),MutedInk=new Color32(173,196,181,255),Mint=new Color32(153,236,184,255),Amber=new Color32(255,194,110,255),Alarm=new Color32(255,136,118,255),Shadow=new Color32(8,13,14,84),Overlay=new Color32(8,13,14,139);
private static readonly Color DoyleAccent=new Color32(147,211,239,255),MapGround=new Color32(18,32,32,255),MapCorridor=new Color32(85,114,103,255);
/// <summary>
/// Each HUD instance builds its styles once through Style. Their text is white, so the colour
/// passed to Label sets the final ink.
/// </summary>
private readonly GUIStyle tag=Style(12,FontStyle.Bold,TextAnchor.MiddleLeft),tagRight=Style(12,FontStyle.Bold,TextAnchor.MiddleRight);
private readonly GUIStyle body=Style(16,FontStyle.Normal,TextAnchor.UpperLeft,true),item=Style(16,FontStyle.Bold,TextAnchor.MiddleLeft),key=Style(12,FontStyle.Bold,TextAnchor.MiddleCenter);
private readonly GUIStyle time=Style(31,FontStyle.Bold,TextAnchor.MiddleRight),title=Style(78,FontStyle.Bold,TextAnchor.MiddleLeft),headline=Style(42,FontStyle.Bold,TextAnchor.MiddleLeft);
private readonly GUIStyle section=Style(22,FontStyle.Bold,TextAnchor.MiddleLeft),longLocation=Style(18,FontStyle.Bold,TextAnchor.MiddleLeft),regionLabel=Style(16,FontStyle.Bold,TextAnchor.MiddleCenter);
private readonly GUIStyle longRegionLabel=Style(14,FontStyle.Bold,TextAnchor.MiddleCenter),prompt=Style(16,FontStyle.Bold,TextAnchor.MiddleCenter,true),fine=Style(13,FontStyle.Normal,TextAnchor.MiddleLeft,true);
/// <summary>
/// Stations, Supplies and StationColors are parallel arrays indexed by station 0 to 2, and bit i of
/// RepairedMask marks station i as repaired. Progress is indexed by CountRepairs, which returns 0
/// to 3.
/// </summary>
private static readonly string[] Stations={"Generator","Cooling","Hydroponics"},Supplies={"Fuse","Mesh filter","Seed pack"},Progress={"0 / 3","1 / 3","2 / 3","3 / 3"};
private static readonly Color[] StationColors={Amber,new Color32(124,221,240,255),Mint};
/// <summary>
/// Three columns (-42..-15, -13..13, 15..42) and three rows leave 2-unit gaps between regions. The
/// corridors in DrawMap run through these gaps: X = -14 lies between -15 and -13. ThornScrub and
/// FogDesert split the right middle cell at ±0.35.
/// </summary>
private static readonly MapRegion[] RegionPlans={
new MapRegion(DomeRegion.Rainforest,Rect.MinMaxRect(-42,12,-15,31),new Color32(119,211,157,255),true),
new MapRegion(DomeRegion.Ocean,Rect.MinMaxRect(-13,12,13,31),new Color32(106,202,227,255),true),
new MapRegion(DomeRegion.MangroveWetlands,Rect.MinMaxRect(15,12,42,31),new Color32(118,197,169,255)),
new MapRegion(DomeRegion.Savanna,Rect.MinMaxRect(-42,-9,-15,9),new Color32(222,198,121,255)),
new MapRegion(DomeRegion.Orchard,Rect.MinMaxRect(-13,-9,13,9),new Color32(180,208,115,255)),
new MapRegion(DomeRegion.ThornScrub,Rect.MinMaxRect(15,0.35f,42,9),new Color32(190,181,145,255)),
new MapRegion(DomeRegion.FogDesert,Rect.MinMaxRect(15,-9,42,-0.35f),new Color32(230,173,133,255),true),
new MapRegion(DomeRegion.Agriculture,Rect.MinMaxRect(-42,-31,-15,-13),new Color32(188,220,118,255),true),
new MapRegion(DomeRegion.HumanHabitat,Rect.MinMaxRect(-13,-31,13,-13),new Color32(197,182,211,255)),
new MapRegion(DomeRegion.Technosphere,Rect.MinMaxRect(15,-31,42,-13),new Color32(159,182,212,255))};

/// <summary>
/// The scale is min(width/1100, height/700), so one axis is exactly 1100 or 700 units and the other
/// grows. At 1920×1080 the scale is 1.543, giving a canvas of about 1244×700. A zero-size screen
/// returns early, before any division. The finally block restores the matrix even when the title
/// branch returns.
/// </summary>
public void Draw(DomeGame game)
{if(Screen.width<1||Screen.height<1)return;Matrix4x4 old=GUI.matrix;float scale=Mathf.Min(Screen.width/1100f,Screen.height/700f);float width=Screen.width/scale,height=Screen.height/scale;GUI.matrix=Matrix4x4.Scale(new Vector3(scale,scale,1));try
{if(game.Phase==GamePhase.Title){DrawTitle(game,width,height);return;}
// Every non-title phase draws the gameplay HUD first, so the map or shift card layers over it.
DrawGameplay(game,width,height);
// The map appears only while Playing. Any other phase, such as paused, won or lost, gets the shift
// card instead, even when MapOpen is set.
if(game.Phase==GamePhase.Playing&&game.MapOpen)DrawMap(game,width,height);
else if(game.Phase!=GamePhase.Playing)DrawShiftCard(game,width,height);
}finally{GUI.matrix=old;}}

/// <summary>
/// The backdrop is only lightly tinted so the scene stays visible. The 595-tall card is centred
/// vertically; at a canvas height of 700 its top sits at 52.5.
/// </summary>
private void DrawTitle(DomeGame game,float width,float height)
{Fill(new Rect(0,0,width,height),new Color32(14,22,21,53));
Rect card=new Rect(32,(height-595)*.5f,432,595);DrawPanel(card);Fill(new Rect(card.x,card.y,5,card.height),Amber);
float x=card.x+28,y=card.y+27;
Label(new Rect(x,y,314,20),"GREENHOUSE MAINTENANCE",tag,Amber);DrawBadge(card.xMax-80,y+8);
Label(new Rect(x-3,y+24,338,86),"DOME",title,Ink);Label(new Rect(x-3,y+88,338,86),"SHIFT",title,Mint);
Fill(new Rect(x,y+177,375,1),Border);Label(new Rect(x,y+189,350,43),"You came looking for a bathroom. The greenhouse locked you in.",body,Ink);
Label(new Rect(x,y+232,371,57),"Tour the Rainforest, Tropical Lagoon, Farm and Great Desert, or repair three stations before lockdown.",body,MutedInk);
Label(new Rect(x,y+299,215,19),"CHOOSE A CHARACTER",tag,Amber);Label(new Rect(x+206,y+299,169,19),"LEFT / RIGHT ARROWS",tagRight,MutedInk);
DrawCharacterOption(game,new Rect(x,y+324,181,58),PlayableCharacter.Bud);
DrawCharacterOption(game,new Rect(x+194,y+324,181,58),PlayableCharacter.Doyle);
// Each button returns true only when its overlaid GUI.Button reports a click, and the matching
// game method runs then.
if(ActionButton(new Rect(x,y+397,375,52),"EXPLORE DOME","X"))game.StartExplore();
if(SecondaryButton(new Rect(x,y+462,375,42),"Start timed shift","ENTER",63))game.StartShift();
float controlsY=y+524;DrawBinding(x,controlsY,118,"WASD / ARROWS","Move");DrawBinding(x+175,controlsY,30,"E","Use");DrawBinding(x+266,controlsY,46,"ESC","Pause");
// The fullscreen toggle appears only when the game allows it. The sound button is always drawn at
// the top-right corner.
if(game.CanToggleFullscreen)DrawFullscreenButton(game,new Rect(width-325,24,167,34));
DrawSoundButton(game,new Rect(width-150,24,126,34));}

/// <summary>
/// Explore mode shows a card with the character and current region. A timed shift shows the
/// objectives list and the lockout clock instead.
/// </summary>
private void DrawGameplay(DomeGame game,float width,float height)
{if(game.Exploring)
{Rect location=new Rect(24,24,252,75);DrawPanel(location);Fill(new Rect(location.x,location.y,3,location.height),Mint);
Label(new Rect(location.x+15,location.y+12,218,18),game.Character==PlayableCharacter.Bud?"EXPLORING AS BUD":"EXPLORING AS DOYLE",tag,Mint);
// MangroveWetlands gets the 18-point style instead of the 22-point section style. Every other
// region uses section.
GUIStyle locationStyle=game.CurrentRegion==DomeRegion.MangroveWetlands?longLocation:section;
Label(new Rect(location.x+15,location.y+34,224,27),DomeEnvironment.RegionName(game.CurrentRegion),locationStyle,Ink);}
else{DrawObjectives(new Rect(24,24,252,166),game.RepairedMask);DrawClock(new Rect(width-209,24,185,82),game.TimeLeft,game.RoundLength);}
// Navigation buttons appear only while Playing, so they are absent under the shift card.
if(game.Phase==GamePhase.Playing)DrawNavigation(game,width);
float bottom=height-24;Rect radio=new Rect(24,bottom-64,326,64),pocket=new Rect(width-217,bottom-64,193,64);
// The radio panel appears only when Dispatch holds non-whitespace text.
if(!string.IsNullOrWhiteSpace(game.Dispatch))DrawRadio(radio,game.Dispatch);
// A timed shift always shows the tool belt. Explore mode shows it only while Carried is 0 or more,
// meaning an item is held.
if(!game.Exploring||game.Carried>=0)DrawPocket(pocket,game.Carried,game.Character);
float center=width*.5f;
// The prompt is centred at the same height as the radio and tool belt, just above the hint bar.
if(!string.IsNullOrWhiteSpace(game.Prompt)){Rect promptRect=new Rect(center-184,bottom-64,368,36);DrawPanel(promptRect);Fill(new Rect(promptRect.x,promptRect.y,3,promptRect.height),Amber);
Label(new Rect(promptRect.x+9,promptRect.y,promptRect.width-18,promptRect.height),game.Prompt,prompt,Ink);}
Rect hint=new Rect(center-192,bottom-24,384,24);Fill(hint,Panel);
Label(hint,"WASD / Arrows  Move   E  Use   Esc  Pause   M  Sound",key,MutedInk);}

/// <summary>
/// The three buttons span 108 + 7 + 143 + 7 + 142 = 407 units, so subtracting 407 centres the row.
/// </summary>
private void DrawNavigation(DomeGame game,float width)
{float x=(width-407)*.5f;
if(NavigationButton(new Rect(x,24,108,33),"Map","TAB",34,game.MapOpen))game.ToggleMap();
if(NavigationButton(new Rect(x+115,24,143,33),game.Overview?"Overview cam":"Follow cam","C",24,game.Overview))game.ToggleOverview();
if(NavigationButton(new Rect(x+265,24,142,33),game.Cutaway?"Roof cutaway":"Roof visible","V",24,game.Cutaway))game.ToggleRoof();
// The region strip appears only in a timed shift, because explore mode already names the region in
// its location card.
if(!game.Exploring){Rect region=new Rect(width*.5f-118,62,236,23);Fill(region,Panel);Label(region,DomeEnvironment.RegionName(game.CurrentRegion),key,MutedInk);}}

/// <summary>
/// The panel is 720×550 and centred on the canvas. Its close button calls ToggleMap, the same
/// method as the navigation Map button.
/// </summary>
private void DrawMap(DomeGame game,float width,float height)
{Rect panel=new Rect((width-720)*.5f,(height-550)*.5f,720,550);DrawPanel(panel);Fill(new Rect(panel.x,panel.y,panel.width,3),Mint);
Label(new Rect(panel.x+22,panel.y+13,235,31),"Dome map",section,Ink);
Label(new Rect(panel.x+22,panel.y+43,370,19),DomeEnvironment.RegionName(game.CurrentRegion),tag,Mint);
if(NavigationButton(new Rect(panel.xMax-132,panel.y+19,109,32),"Close","TAB",34,false))game.ToggleMap();
Rect floor=new Rect(panel.x+80,panel.y+72,560,416.74417f);
Fill(floor,MapGround);Stroke(floor,MapCorridor);
// Regions are drawn before the corridors and pins so that the dashes and markers sit on top of the
// region fills.
foreach(MapRegion region in RegionPlans)DrawMapRegion(floor,region,region.Region==game.CurrentRegion);
// Vertical corridors are drawn at world X ±14 and horizontal ones at Z 10.5 and -11, all inside
// the gaps between RegionPlans rectangles.
DrawMapCorridor(floor,-14,true);DrawMapCorridor(floor,14,true);DrawMapCorridor(floor,10.5f,false);DrawMapCorridor(floor,-11,false);
DrawNorthArrow(panel.x+37,floor.y+7);
// Station, spare and airlock pins appear only in a timed shift, and the legend entries for them
// follow the same rule.
if(!game.Exploring)DrawChallengePins(floor,game);
// The player pin is drawn after every other marker so it is never covered. CanvasPoint clamps
// MapPosition to the 0–1 range.
DrawPlayerPin(CanvasPoint(floor,game.MapPosition));
float legendY=panel.yMax-42;Fill(new Rect(panel.x+22,legendY-7,panel.width-44,1),Border);
DrawPlayerPin(new Vector2(panel.x+28,legendY+12));Label(new Rect(panel.x+42,legendY,91,24),"You",fine,MutedInk);
Fill(new Rect(panel.x+103,legendY+10,12,3),Amber);Label(new Rect(panel.x+121,legendY,111,24),"Film tour",fine,MutedInk);
Fill(new Rect(panel.x+212,legendY+10,13,2),MapCorridor);Label(new Rect(panel.x+233,legendY,92,24),"Corridor",fine,MutedInk);
if(!game.Exploring){DrawMapPin(new Vector2(panel.x+331,legendY+12),Ink,PinKind.Station);Label(new Rect(panel.x+346,legendY,84,24),"Station",fine,MutedInk);
DrawMapPin(new Vector2(panel.x+438,legendY+12),Ink,PinKind.Spare);Label(new Rect(panel.x+451,legendY,84,24),"Spare",fine,MutedInk);
DrawMapPin(new Vector2(panel.x+527,legendY+12),Ink,PinKind.Airlock);Label(new Rect(panel.x+541,legendY,133,24),"Airlock",fine,MutedInk);}}

/// <summary>
/// WorldPoint is called with the other axis at 0 only to find where the line falls on the canvas.
/// Dashes are 7 long, start every 16 units from offset 8, and stop before length − 14. Across the
/// 560-wide floor this gives 34 dashes, the last starting at 536.
/// </summary>
private static void DrawMapCorridor(Rect floor,float coordinate,bool vertical)
{Vector2 source=vertical?WorldPoint(floor,coordinate,0):WorldPoint(floor,0,coordinate);float length=vertical?floor.height:floor.width;const float dash=7,gap=9;
for(float offset=8;offset<length-14;offset+=dash+gap)Fill(vertical?new Rect(source.x-.5f,floor.y+offset,1,dash):new Rect(floor.x+offset,source.y-.5f,dash,1),MapCorridor);}

/// <summary>
/// Draws an "N" with a shaft beneath it and a two-step arrowhead at the top of the shaft.
/// </summary>
private void DrawNorthArrow(float x,float y)
{Label(new Rect(x-9,y,18,18),"N",key,MutedInk);Fill(new Rect(x-.5f,y+22,1,19),MutedInk);Fill(new Rect(x-2,y+23,4,2),MutedInk);Fill(new Rect(x-4,y+25,8,2),MutedInk);}

/// <summary>
/// MapPoint(i) is station i, MapPoint(i+3) is its spare, and MapPoint(6) is the airlock. A hover
/// counts within a squared distance of 80, about 8.9 units. Later checks overwrite hint, so if pins
/// overlap the airlock's label wins.
/// </summary>
private void DrawChallengePins(Rect floor,DomeGame game)
{string hint=null;Vector2 mouse=Event.current.mousePosition;
for(int i=0;i<Stations.Length;i++)
{bool repaired=(game.RepairedMask&(1<<i))!=0;Vector2 stationPoint=CanvasPoint(floor,game.MapPoint(i));
DrawMapPin(stationPoint,repaired?MutedInk:StationColors[i],PinKind.Station);
if((mouse-stationPoint).sqrMagnitude<80)hint=Stations[i];
// A spare pin disappears once its station is repaired or while the player carries that spare.
if(!repaired&&game.Carried!=i)
{Vector2 sparePoint=CanvasPoint(floor,game.MapPoint(i+3));DrawMapPin(sparePoint,StationColors[i],PinKind.Spare);
if((mouse-sparePoint).sqrMagnitude<80)hint=Supplies[i];}}
Vector2 airlockPoint=CanvasPoint(floor,game.MapPoint(6));
// The airlock turns Mint only when all three stations are repaired.
DrawMapPin(airlockPoint,CountRepairs(game.RepairedMask)==3?Mint:Ink,PinKind.Airlock);
if((mouse-airlockPoint).sqrMagnitude<80)hint="Airlock";
// The tooltip is centred 67 units left of the cursor and 35 above it, with its x clamped so the
// 134-wide card stays inside the floor.
if(hint!=null){Rect card=new Rect(Mathf.Clamp(mouse.x-67,floor.xMin,floor.xMax-134),mouse.y-35,134,23);DrawPanel(card);Label(card,hint,key,Ink);}}

/// <summary>
/// Each pin first clears a 10×10 square with MapGround so it stays legible over region colours and
/// corridors.
/// </summary>
private static void DrawMapPin(Vector2 point,Color color,PinKind kind)
{Rect surround=new Rect(point.x-5,point.y-5,10,10);Fill(surround,MapGround);
if(kind==PinKind.Station){Stroke(surround,color);Fill(new Rect(point.x-2,point.y-2,4,4),color);return;}
if(kind==PinKind.Spare){Fill(new Rect(point.x-3,point.y-3,6,6),color);return;}
Fill(new Rect(point.x-4,point.y-1,8,2),color);Fill(new Rect(point.x-1,point.y-4,2,8),color);}

private static void DrawPlayerPin(Vector2 point)
{Fill(new Rect(point.x-7,point.y-7,14,14),MapGround);Stroke(new Rect(point.x-6,point.y-6,12,12),Mint);Fill(new Rect(point.x-3,point.y-3,6,6),Ink);}

/// <summary>
/// Converts world X/Z to normalised map coordinates through DomeEnvironment.MapCoordinates, then to
/// canvas space.
/// </summary>
private static Vector2 WorldPoint(Rect floor,float x,float z)
{return CanvasPoint(floor,DomeEnvironment.MapCoordinates(new Vector2(x,z)));}

/// <summary>
/// The y axis is flipped because GUI y grows downward, so normalised (0,0) lands at the floor's
/// bottom-left. Out-of-range points are clamped onto the edge. For example, (0.5, 0.25) lands at
/// floor.x + 280 and yMax − 104.19.
/// </summary>
private static Vector2 CanvasPoint(Rect floor,Vector2 normalized)
{return new Vector2(floor.x+Mathf.Clamp01(normalized.x)*floor.width,floor.yMax-Mathf.Clamp01(normalized.y)*floor.height);}

/// <summary>
/// The rows start 42 units down and are 38 apart. The third row ends at 42 + 76 + 33 = 151, inside
/// the 166-tall panel.
/// </summary>
private void DrawObjectives(Rect rect,int repairedMask)
{DrawPanel(rect);int repairs=CountRepairs(repairedMask);string status=repairs==3?"RETURN TO THE AIRLOCK":"RESTORE THE DOME";Color statusColor=repairs==3?Mint:Amber;
Fill(new Rect(rect.x,rect.y,rect.width,3),statusColor);Label(new Rect(rect.x+14,rect.y+12,174,22),status,tag,statusColor);Label(new Rect(rect.xMax-49,rect.y+12,35,22),Progress[repairs],tagRight,MutedInk);
for(int i=0;i<Stations.Length;i++)
{bool repaired=(repairedMask&(1<<i))!=0;Rect row=new Rect(rect.x+10,rect.y+42+i*38,rect.width-20,33);Fill(row,Inset);
DrawStationIcon(row.x+9,row.y+8,i,StationColors[i]);Label(new Rect(row.x+33,row.y,118,row.height),Stations[i],item,Ink);
Label(new Rect(row.xMax-68,row.y,59,row.height),repaired?"ONLINE":"OFFLINE",tagRight,repaired?Mint:MutedInk);}}

/// <summary>
/// The accent switches to Alarm at 15 seconds or less. The fill guards a zero duration and clamps
/// the fraction so the bar never goes negative or overflows.
/// </summary>
private void DrawClock(Rect rect,float remaining,float duration)
{DrawPanel(rect);Color accent=remaining<=15?Alarm:Amber;Label(new Rect(rect.x+13,rect.y+13,81,17),"SAFETY",tag,MutedInk);Label(new Rect(rect.x+13,rect.y+32,81,17),"LOCKOUT IN",tag,MutedInk);
Label(new Rect(rect.xMax-85,rect.y+9,71,43),TimeText(remaining),time,accent);Rect progress=new Rect(rect.x+13,rect.yMax-20,rect.width-26,6);Fill(progress,Inset);
float fraction=duration>0?Mathf.Clamp01(remaining/duration):0;Fill(new Rect(progress.x,progress.y,progress.width*fraction,progress.height),accent);}

private void DrawRadio(Rect rect,string message)
{DrawPanel(rect);Fill(new Rect(rect.x+14,rect.y+15,6,6),Mint);Label(new Rect(rect.x+27,rect.y+9,rect.width-39,18),"DISPATCH",tag,Mint);
Label(new Rect(rect.x+14,rect.y+26,rect.width-28,30),message,fine,Ink);}

/// <summary>
/// An item counts as carried only when its index is inside Supplies. Any other value shows "Empty"
/// and no icon, so the arrays are never read out of range.
/// </summary>
private void DrawPocket(Rect rect,int carried,PlayableCharacter character)
{DrawPanel(rect);Label(new Rect(rect.x+14,rect.y+9,rect.width-28,18),character==PlayableCharacter.Bud?"BUD'S TOOL BELT":"DOYLE'S TOOL BELT",tag,CharacterAccent(character));bool carrying=carried>=0&&carried<Supplies.Length;
if(carrying)DrawStationIcon(rect.x+15,rect.y+35,carried,StationColors[carried]);
Label(new Rect(rect.x+(carrying?39:14),rect.y+27,rect.width-49,30),carrying?Supplies[carried]:"Empty",item,carrying?Ink:MutedInk);}

/// <summary>
/// Any phase other than Paused or Won gets the Alarm accent and the "Lockdown." headline. The card
/// grows from 294 to 352 units to fit the secondary button, which is hidden only when paused during
/// a timed shift.
/// </summary>
private void DrawShiftCard(DomeGame game,float width,float height)
{Fill(new Rect(0,0,width,height),Overlay);bool won=game.Phase==GamePhase.Won,paused=game.Phase==GamePhase.Paused,canChooseCharacter=!paused||game.Exploring;float cardHeight=canChooseCharacter?352:294;Rect card=new Rect((width-434)*.5f,(height-cardHeight)*.5f,434,cardHeight);DrawPanel(card);Color accent=won?Mint:paused?Amber:Alarm;Fill(new Rect(card.x,card.y,card.width,4),accent);float x=card.x+26;
Label(new Rect(x,card.y+23,300,20),paused?"SHIFT CONTROL":"SHIFT REPORT",tag,accent);Label(new Rect(x,card.y+46,380,58),paused?"Taking a break?":won?"You made it out.":"Lockdown.",headline,Ink);
if(paused){string detail=game.Exploring?DomeEnvironment.RegionName(game.CurrentRegion):"The shift clock is paused.";Label(new Rect(x,card.y+106,380,48),detail,body,MutedInk);}
else{DrawStat(new Rect(x,card.y+113,187,63),"STATIONS ONLINE",Progress[CountRepairs(game.RepairedMask)]);DrawStat(new Rect(x+195,card.y+113,187,63),"TIME LEFT",TimeText(game.TimeLeft));}
string retry=game.Character==PlayableCharacter.Bud?"RETRY AS BUD":"RETRY AS DOYLE";
// The ENTER button resumes a paused game and restarts after a win or loss.
if(ActionButton(new Rect(x,card.y+198,382,50),paused?"RESUME SHIFT":retry,"ENTER")){if(paused)game.Resume();else game.Restart();}
// The button is labelled "Return to title" when paused and "Change character" otherwise, and both
// labels call ChooseCharacter.
if(canChooseCharacter&&SecondaryButton(new Rect(x,card.y+261,382,42),paused?"Return to title":"Change character","B",24))game.ChooseCharacter();
// The fullscreen button appears only on the pause card, and the key hint shrinks to 90 units to
// make room for it.
bool fullscreenInCard=paused&&game.CanToggleFullscreen;Label(new Rect(x,card.yMax-38,fullscreenInCard?90:226,24),paused?"ESC   Resume":"R   Retry shift",tag,MutedInk);
if(fullscreenInCard)DrawFullscreenButton(game,new Rect(x+94,card.yMax-39,154,25));DrawSoundButton(game,new Rect(card.xMax-151,card.yMax-39,125,25));}

/// <summary>
/// A card is highlighted when selected or hovered. The selected one also gets an accent outline, a
/// side strip and an accent-filled key cap, and clicking anywhere on the card selects that
/// character.
/// </summary>
private void DrawCharacterOption(DomeGame game,Rect rect,PlayableCharacter character)
{bool selected=game.Character==character,bud=character==PlayableCharacter.Bud,hover=rect.Contains(Event.current.mousePosition);Color accent=CharacterAccent(character);Fill(rect,selected||hover?Border:Inset);Stroke(rect,selected?accent:Border);if(selected)Fill(new Rect(rect.x,rect.y,3,rect.height),accent);
DrawCharacterPortrait(new Rect(rect.x+10,rect.y+8,42,42),bud,accent);Label(new Rect(rect.x+61,rect.y+8,79,22),bud?"Bud":"Doyle",item,Ink);Label(new Rect(rect.x+61,rect.y+29,80,17),bud?"Macintosh":"Johnson",fine,MutedInk);DrawKey(new Rect(rect.xMax-33,rect.y+17,24,24),bud?"1":"2",selected?accent:Inset,selected?accent:Border,selected?Panel:Ink);
if(GUI.Button(rect,GUIContent.none,GUIStyle.none))game.SelectCharacter(character);}

private static Color CharacterAccent(PlayableCharacter character){return character==PlayableCharacter.Bud?Amber:DoyleAccent;}

/// <summary>
/// Builds a small pixel-art portrait from filled rectangles. The Bud variant uses a taller dark
/// block and a red band, and the other variant adds a small block on top instead.
/// </summary>
private static void DrawCharacterPortrait(Rect rect,bool bud,Color accent)
{Color block=bud?new Color32(72,48,44,255):new Color32(238,199,115,255),skin=bud?new Color32(223,163,128,255):new Color32(247,188,156,255);
float x=rect.x,y=rect.y;Fill(rect,Panel);Fill(new Rect(x+6,y+32,30,8),accent);Fill(new Rect(x+10,y+29,22,5),accent);
Fill(new Rect(x+11,y+8,20,bud?25:11),block);Fill(new Rect(x+16,y+13,12,14),skin);Fill(new Rect(x+20,y+27,5,5),skin);
Fill(new Rect(x+14,y+9,13,5),block);
if(bud)Fill(new Rect(x+13,y+11,16,3),new Color32(200,91,84,255));else Fill(new Rect(x+16,y+5,9,5),block);
Fill(new Rect(x+19,y+17,2,2),Panel);Fill(new Rect(x+25,y+17,2,2),Panel);}

private void DrawStat(Rect rect,string text,string value)
{Fill(rect,Inset);Label(new Rect(rect.x+11,rect.y+8,rect.width-22,18),text,tag,MutedInk);Label(new Rect(rect.x+11,rect.y+29,rect.width-22,24),value,item,Ink);}

private void DrawSoundButton(DomeGame game,Rect rect)
{bool hover=rect.Contains(Event.current.mousePosition);Fill(rect,hover?Border:Inset);Stroke(rect,Border);
Label(new Rect(rect.x+4,rect.y,rect.width-8,rect.height),game.Muted?"SOUND OFF    M":"SOUND ON    M",key,Ink);
if(GUI.Button(rect,GUIContent.none,GUIStyle.none))game.ToggleMute();}

private void DrawFullscreenButton(DomeGame game,Rect rect)
{if(NavigationButton(rect,game.Fullscreen?"Windowed":"Fullscreen","F11",33,false))game.ToggleFullscreen();}

/// <summary>
/// The shadow is offset 3 units down. Hovering swaps the Mint fill for Ink, and the label leaves
/// 102 units on the right for the key cap.
/// </summary>
private bool ActionButton(Rect rect,string text,string binding)
{bool hover=rect.Contains(Event.current.mousePosition);Fill(new Rect(rect.x,rect.y+3,rect.width,rect.height),Shadow);Fill(rect,hover?Ink:Mint);
Label(new Rect(rect.x+16,rect.y,rect.width-102,rect.height),text,item,Panel);
DrawKey(new Rect(rect.xMax-76,rect.y+12,63,rect.height-24),binding,Panel,Inset,Ink);
// GUIStyle.none makes the button an invisible hit area over the painted visuals.
return GUI.Button(rect,GUIContent.none,GUIStyle.none);}

/// <summary>
/// bindingWidth sizes both the key cap and the space held back from the label. The title screen
/// passes 63 so the cap fits "ENTER".
/// </summary>
private bool SecondaryButton(Rect rect,string text,string binding,float bindingWidth=24)
{bool hover=rect.Contains(Event.current.mousePosition);Fill(rect,hover?Border:Inset);Stroke(rect,Border);
Label(new Rect(rect.x+16,rect.y,rect.width-bindingWidth-44,rect.height),text,item,Ink);
DrawKey(new Rect(rect.xMax-bindingWidth-13,rect.center.y-12,bindingWidth,24),binding,Inset,Border,Ink);
return GUI.Button(rect,GUIContent.none,GUIStyle.none);}

/// <summary>
/// When active is set, the button's outline and label turn Mint to show the mode that is on.
/// </summary>
private bool NavigationButton(Rect rect,string text,string binding,float bindingWidth,bool active)
{bool hover=rect.Contains(Event.current.mousePosition);Fill(rect,hover?Border:Panel);Stroke(rect,active?Mint:Border);
Label(new Rect(rect.x+10,rect.y,rect.width-bindingWidth-20,rect.height),text,fine,active?Mint:Ink);
DrawKey(new Rect(rect.xMax-bindingWidth-6,rect.center.y-10,bindingWidth,20),binding,Inset,Border,MutedInk);
return GUI.Button(rect,GUIContent.none,GUIStyle.none);}

private void DrawBinding(float x,float y,float keyWidth,string binding,string action)
{DrawKey(new Rect(x,y,keyWidth,24),binding,Inset,Border,Ink);Label(new Rect(x+keyWidth+8,y,72,24),action,fine,MutedInk);}

private void DrawKey(Rect rect,string text,Color background,Color edge,Color ink)
{Fill(rect,background);Stroke(rect,edge);Label(rect,text,key,ink);}

private static void DrawBadge(float x,float y)
{Stroke(new Rect(x,y,52,52),Border);Fill(new Rect(x+7,y+39,38,2),Mint);Fill(new Rect(x+12,y+30,2,9),Mint);Fill(new Rect(x+18,y+22,2,17),Mint);Fill(new Rect(x+25,y+19,2,20),Mint);Fill(new Rect(x+32,y+22,2,17),Mint);Fill(new Rect(x+38,y+30,2,9),Mint);Fill(new Rect(x+25,y+7,2,4),Amber);Fill(new Rect(x+38,y+13,4,2),Amber);Fill(new Rect(x+10,y+13,4,2),Amber);}

private static void DrawStationIcon(float x,float y,int index,Color color)
{if(index==0){Fill(new Rect(x+5,y,7,4),color);Stroke(new Rect(x+3,y+3,11,11),color);Fill(new Rect(x+5,y+14,7,3),color);return;}
if(index==1){Stroke(new Rect(x+1,y+1,16,15),color);Fill(new Rect(x+4,y+5,10,1),color);Fill(new Rect(x+4,y+8,10,1),color);Fill(new Rect(x+4,y+11,10,1),color);return;}
Fill(new Rect(x+8,y+6,2,10),color);Fill(new Rect(x+3,y+5,5,3),color);Fill(new Rect(x+10,y+2,5,3),color);Fill(new Rect(x+5,y+14,8,2),color);}

private string clockText;private int lastSeconds=-1;
/// <summary>
/// The rounded seconds are cached, so a new string is built only when the displayed second changes.
/// CeilToInt turns 59.2 into 60, which shows "1:00", and negative times clamp to "0:00".
/// </summary>
private string TimeText(float timeLeft)
{int seconds=Mathf.Max(0,Mathf.CeilToInt(timeLeft));if(seconds!=lastSeconds){lastSeconds=seconds;clockText=string.Format("{0}:{1:00}",seconds/60,seconds%60);}return clockText;}

/// <summary>
/// Only bits 0 to 2 are counted, so the result stays within 0 to 3 and is a valid Progress index.
/// For example, mask 5 (binary 101) gives 2.
/// </summary>
private static int CountRepairs(int mask){return(mask&1)+((mask>>1)&1)+((mask>>2)&1);}
/// <summary>
/// Text is clipped to its rectangle and drawn in white so Label's tint decides the colour.
/// </summary>
private static GUIStyle Style(int size,FontStyle weight=FontStyle.Normal,TextAnchor anchor=TextAnchor.MiddleLeft,bool wraps=false){return new GUIStyle{fontSize=size,fontStyle=weight,alignment=anchor,wordWrap=wraps,clipping=TextClipping.Clip,normal={textColor=Color.white}};}
private static void Label(Rect bounds,string text,GUIStyle style,Color color){Color old=GUI.contentColor;GUI.contentColor=color;GUI.Label(bounds,text,style);GUI.contentColor=old;}
/// <summary>
/// The shadow is offset 3 right and 5 down and drawn before the panel, so it shows only along those
/// two edges.
/// </summary>
private static void DrawPanel(Rect rect){Fill(new Rect(rect.x+3,rect.y+5,rect.width,rect.height),Shadow);Fill(rect,Panel);Stroke(rect,Border);}
/// <summary>
/// Draws a 1-unit outline. The side strips skip the corner pixels that the top and bottom strips
/// already cover.
/// </summary>
private static void Stroke(Rect rect,Color color){Fill(new Rect(rect.x,rect.y,rect.width,1),color);Fill(new Rect(rect.x,rect.yMax-1,rect.width,1),color);Fill(new Rect(rect.x,rect.y+1,1,rect.height-2),color);Fill(new Rect(rect.xMax-1,rect.y+1,1,rect.height-2),color);}
private static void Fill(Rect rect,Color color){Color previous=GUI.color;GUI.color=color;GUI.DrawTexture(rect,Texture2D.whiteTexture);GUI.color=previous;}
}
}
