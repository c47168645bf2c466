/*
 * Builds a tile-based estate map from JSON estate data and lets the user edit it with the mouse.
 * _Ready assembles a sample JSON description and hands it to EstateData. BuildEstate then paints
 * each cell through ChangeTile, using either the cell's listed type or the base tile. Left clicks
 * paint dirt through terrain connection. Right clicks paint grass, then redraw the eight
 * neighbours from their saved tiles.
 */
using Godot;
using System;
using Godot.Collections;
using SimpleJSON;

public partial class EstateEditor : Node
{
	public EstateData currentEstateData;
	
	private const int TERRAIN_SET_ID = 0;
	private const string TILE_NAME = "dirt";
	
	[Export()] public TileSet TileSetResource{ get; set; }
	[Export()] public TileMap Estate{ get; set; }
	
	public override void _Ready()
	{
		currentEstateData = new EstateData();
		
		JSONObject generalInfo = new JSONObject();
		currentEstateData.GeneralInfo = generalInfo;
		
		//General info of the estate. Require in all estates
		generalInfo.Add("Width", 20);
		generalInfo.Add("Height", 20);
		generalInfo.Add("BaseTile", "Grass");
		
		JSONArray content = new JSONArray();

		JSONObject gardenNode = new JSONObject();
		JSONObject coordsNode1 = new JSONObject();
		coordsNode1.Add("X", 2);
		coordsNode1.Add("Y", 4);
		gardenNode.Add("Coords", coordsNode1);
		gardenNode.Add("Type", "Dirt");
		
		content.Add(gardenNode);
		
		// Cloning keeps the second entry independent, so setting its X to 4 leaves the first at
		// (2,4); the two dirt cells become (2,4) and (4,4).
		JSONObject clonedGardenNode = gardenNode.Clone().AsObject;
		clonedGardenNode["Coords"]["X"] = 4;
		
		content.Add(clonedGardenNode);
		
		generalInfo.Add("Content", content);
		
		currentEstateData.GeneralInfo = generalInfo;
		
		// BuildEstate reads tileInfoPerPosition, so this call has to come after GeneralInfo is set
		// and before the build.
		currentEstateData.LoadTileInfoPerPosition();
		
		BuildEstate();
		
	}

	public override void _Process(double delta)
	{
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		if (@event is InputEventMouseButton eventMouseButton && eventMouseButton.Pressed)
		{
			// Dividing by the TileMap scale turns the click into unscaled local coordinates; with
			// scale (2,2), a click at (100,40) is mapped as (50,20).
			Vector2I vector2IPosition = Estate.LocalToMap(eventMouseButton.Position / Estate.Scale);
			switch (eventMouseButton.ButtonIndex)
			{
				case MouseButton.Left:
					ChangeTile(vector2IPosition, "Dirt");
					break;
				case MouseButton.Right:
					RemoveTile(vector2IPosition);
					break;
				case MouseButton.WheelUp:
					GD.Print("Wheel up");
					break;
			}
			
		}
	}

	public void ChangeTile(Vector2I position, string tileName)
	{
		// Only Grass and Dirt are handled, and any other name leaves the cell unchanged.
		// TERRAIN_SET_ID is passed as the layer index and also as the terrain set.
		switch (tileName)
		{
			case "Grass":
				
				Estate.SetCell(TERRAIN_SET_ID, position, TileSetResource.GetSourceId(0), new Vector2I(12, 0));
				break;
			case "Dirt":
				
				Godot.Collections.Array<Vector2I> cells = new Godot.Collections.Array<Vector2I> { position };
				
				// Terrain connection chooses the dirt tile variant and also updates neighbouring
				// cells so their edges match.
				Estate.SetCellsTerrainConnect(TERRAIN_SET_ID, cells, TERRAIN_SET_ID, 0, true);
				break;
		}
	}

	public void RemoveTile(Vector2I position)
	{
		Estate.SetCell(TERRAIN_SET_ID, position, TileSetResource.GetSourceId(0), new Vector2I(12, 0));
		
		HandleSurroundingTiles(position);
	}
	
	/// <summary>
	/// Each of the 8 neighbours is first reset to the grass atlas tile, then restored with its
	/// saved source id and atlas coordinates, so the tiles around a removed cell get redrawn.
	/// </summary>
	private void HandleSurroundingTiles(Vector2I centerCell)
	{
		var surroundingCells = GetSurroundingCells(centerCell);

		var surroundingTiles = new System.Collections.Generic.Dictionary<Vector2I, (int, Vector2I)>();

		foreach (var cell in surroundingCells)
		{
			// Each neighbour is read before it is overwritten. An empty cell yields source -1,
			// which the restore loop writes back, leaving the cell empty again.
			var tileId = Estate.GetCellSourceId(0, cell);
			var data = Estate.GetCellTileData(0, cell);
			GD.Print(tileId);
			GD.Print(data);
			surroundingTiles[cell] = (tileId, Estate.GetCellAtlasCoords(0, cell));
			
			Estate.SetCell(TERRAIN_SET_ID, cell, TileSetResource.GetSourceId(0), new Vector2I(12, 0));
		}

		foreach (var tile in surroundingTiles)
		{
			// The saved source id and atlas coordinates redraw the neighbour as it was.
			Estate.SetCell(TERRAIN_SET_ID, tile.Key, tile.Value.Item1, tile.Value.Item2);
		}
		
	}
	
	private System.Collections.Generic.List<Vector2I> GetSurroundingCells(Vector2I centerCell)
	{
		var surroundingCells = new System.Collections.Generic.List<Vector2I>();

		for (int dx = -1; dx <= 1; dx++)
		{
			for (int dy = -1; dy <= 1; dy++)
			{
				if (dx != 0 || dy != 0)
				{
					// Center (5,5) yields (4,4), (4,5), (4,6), (5,4), (5,6), (6,4), (6,5), (6,6),
					// in that order.
					surroundingCells.Add(new Vector2I(centerCell.X + dx, centerCell.Y + dy));
				}
			}
		}

		return surroundingCells;
	}
	
	private void BuildEstate()
	{
		// Width and Height are cast from JSON nodes and read again on every loop test.
		for (int w = 0; w < (int)currentEstateData.GeneralInfo["Width"]; w++)
		{
			for (int h = 0; h < (int)currentEstateData.GeneralInfo["Height"]; h++)
			{
				Vector2I cell = new Vector2I(w, h);
				// Cells listed in tileInfoPerPosition take their own Type, and all other cells
				// take BaseTile.
				if (currentEstateData.tileInfoPerPosition.ContainsKey(cell))
				{
					ChangeTile(cell, (string)currentEstateData.tileInfoPerPosition[cell]["Type"]);
				}
				else
				{
					ChangeTile(cell, (string)currentEstateData.GeneralInfo["BaseTile"]);
				}
			}
		}
	}
	
}
