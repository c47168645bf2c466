// Stand-in for the Godot engine's C# API: GD, the resources the game loads (scenes registered by
// host/, images read from the res root, which is the working folder) and the TileMap's cells.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Godot
{
    public static class GD
    {
        private static readonly Dictionary<string, Resource> cache = new Dictionary<string, Resource>();

        public static void Print(params object[] what) => Console.Out.WriteLine(string.Concat(what ?? new object[] { null }));
        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what ?? new object[] { null }));

        public static Resource Load(string path)
        {
            if (PackedScene.factories.TryGetValue(path, out var factory)) return new PackedScene(factory);
            if (cache.TryGetValue(path, out var resource)) return resource;
            // Only .png, .jpg and .svg files load, as a Texture2D holding just its path; any other
            // unregistered path gives null, where Godot loads any imported resource.
            if (File.Exists(path.Replace("res://", "")) && new[] { ".png", ".jpg", ".svg" }.Contains(Path.GetExtension(path)))
                return cache[path] = new Texture2D { ResourcePath = path };
            PrintErr("ERROR: Resource file not found: " + path);
            return null;
        }

        public static T Load<T>(string path) where T : class => (T)(object)Load(path);
    }

    public class Resource : GodotObject
    {
        public string ResourcePath { get; set; } = "";
    }

    public class Texture2D : Resource { }

    public class PackedScene : Resource
    {
        internal static readonly Dictionary<string, Func<Node>> factories = new Dictionary<string, Func<Node>>();
        private readonly Func<Node> factory;

        internal PackedScene(Func<Node> factory) { this.factory = factory; }

        // What the editor's saved .tscn file is here: host/ registers how each scene is built.
        public static void Register(string path, Func<Node> factory) => factories[path] = factory;

        public Node Instantiate() => factory();
    }

    public class TileSet : Resource
    {
        public Vector2I TileSize { get; set; } = new Vector2I(16, 16);
        /// <summary>
        /// Returns the index itself, where Godot returns the id of the index-th source.
        /// </summary>
        public int GetSourceId(int index) => index;
    }

    public class TileData : GodotObject
    {
        public int Terrain { get; set; } = -1;
    }

    public class TileMap : Node2D
    {
        private record Cell(int SourceId, Vector2I AtlasCoords, int Terrain);
        private readonly Dictionary<(int, Vector2I), Cell> cells = new Dictionary<(int, Vector2I), Cell>();

        public TileSet TileSet { get; set; }

        // A source of -1 or atlas coordinates of (-1, -1) erase the cell, as in Godot.
        public void SetCell(int layer, Vector2I coords, int sourceId = -1, Vector2I? atlasCoords = null, int alternativeTile = 0)
        {
            var atlas = atlasCoords ?? new Vector2I(-1, -1);
            if (sourceId == -1 || atlas == new Vector2I(-1, -1)) cells.Remove((layer, coords));
            else cells[(layer, coords)] = new Cell(sourceId, atlas, -1);
        }

        public void SetCellsTerrainConnect(int layer, Collections.Array<Vector2I> cellsToSet, int terrainSet, int terrain, bool ignoreEmptyTerrains = true)
        {
            // Every cell gets source 0, atlas (0, 0) and the terrain, ignoring terrainSet and
            // neighbours; Godot picks the tile whose terrain matches each cell's neighbours.
            foreach (var coords in cellsToSet)
                cells[(layer, coords)] = new Cell(TileSet.GetSourceId(0), new Vector2I(0, 0), terrain);
        }

        public int GetCellSourceId(int layer, Vector2I coords, bool useProxies = false) =>
            cells.TryGetValue((layer, coords), out var cell) ? cell.SourceId : -1;

        public Vector2I GetCellAtlasCoords(int layer, Vector2I coords, bool useProxies = false) =>
            cells.TryGetValue((layer, coords), out var cell) ? cell.AtlasCoords : new Vector2I(-1, -1);

        public TileData GetCellTileData(int layer, Vector2I coords, bool useProxies = false) =>
            cells.TryGetValue((layer, coords), out var cell) ? new TileData { Terrain = cell.Terrain } : null;

        public Vector2I LocalToMap(Vector2 localPosition) =>
            new Vector2I((int)Math.Floor(localPosition.X / TileSet.TileSize.X), (int)Math.Floor(localPosition.Y / TileSet.TileSize.Y));
    }
}
