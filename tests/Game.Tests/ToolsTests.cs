/*
 * Exercises the level authoring tools directly, as the editor calls them, each on objects built in
 * code after TestData.Start. Rock and Combiner build the LOD fixtures the combiner test needs. The
 * other tests set up a floor collider, a named object tree or a capture component. Each then calls
 * the tool's entry method, or just runs frames, and checks the result in the scene or on disk.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The authoring tools, called as the editor calls them: the README's examples.</summary>
[Collection("Engine")]
public class ToolsTests
{
    /// <summary>A rock with two LODs: its renderers are children with box meshes.</summary>
    static LODGroup Rock(Vector3 position)
    {
        var rock = new GameObject("Rock", typeof(LODGroup));
        rock.transform.position = position;
        // Each rock gets two levels: LOD0 a unit box and LOD1 a half-size box, with transition
        // heights 0.5/(i+1), giving 0.5 and 0.25.
        var lods = new[] { 1f, 0.5f }.Select((size, i) =>
        {
            var r = new GameObject("Rock_LOD" + i, typeof(MeshFilter), typeof(MeshRenderer));
            // Passing false keeps the child at local zero, so its box sits exactly where the rock
            // stands.
            r.transform.SetParent(rock.transform, false);
            r.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(Vector3.one * size);
            return new LOD(0.5f / (i + 1), new Renderer[] { r.GetComponent<MeshRenderer>() });
        }).ToArray();
        rock.GetComponent<LODGroup>().SetLODs(lods);
        return rock.GetComponent<LODGroup>();
    }

    static LodMeshCombiner Combiner(string name)
    {
        var c = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(LODGroup), typeof(LodMeshCombiner)).GetComponent<LodMeshCombiner>();
        // Two empty levels, the same count each rock has, for the combiner to fill.
        c.GetComponent<LODGroup>().SetLODs(new[] { new LOD(0.5f, new Renderer[0]), new LOD(0.25f, new Renderer[0]) });
        return c;
    }

    [Fact]
    public void LodMeshCombinerJoinsEachLodsMeshesAndSharesThem()
    {
        TestData.Start();
        var rocks = new[] { Rock(Vector3.zero), Rock(new Vector3(3, 0, 0)) };
        var combiner = Combiner("Rocks");
        var twin = Combiner("RocksTwin");
        // The twin gets the same rocks and is listed in combinersSharedWith, so the test can check
        // it ends up holding the very mesh the combiner built.
        twin.lodGroups = rocks;
        combiner.lodGroups = rocks;
        combiner.combinersSharedWith = new[] { twin };
        combiner.CombineMeshes();

        var lod0 = combiner.GetComponent<MeshFilter>().sharedMesh;
        // Two rocks with a unit-box LOD0 each give twice one box's vertices; the second rock at
        // x=3 reaches x=3.5, so its vertices were moved to its world position.
        Assert.Equal(2 * rocks[0].GetLODs()[0].renderers[0].GetComponent<MeshFilter>().sharedMesh.vertices.Length, lod0.vertices.Length);
        Assert.True(lod0.vertices.Max(v => v.x) > 3, "the second rock's vertices are where it stands");
        // The first child is named LOD_1, while LOD0's mesh sits on the combiner's own filter.
        Assert.Equal("LOD_1", combiner.transform.GetChild(0).name);
        // Combining switches off the source LODGroups and their renderers; EnableRenderers turns
        // both back on, including the LOD1 renderers.
        Assert.All(rocks, r => Assert.False(r.enabled || r.GetLODs()[0].renderers[0].enabled));
        Assert.Equal(lod0, twin.GetComponent<MeshFilter>().sharedMesh);

        combiner.EnableRenderers();
        Assert.All(rocks, r => Assert.True(r.enabled && r.GetLODs()[1].renderers[0].enabled));
    }

    [Fact]
    public void FixturePlacerPutsItsObjectOnTheSurfaceBelow()
    {
        TestData.Start();
        var floor = new GameObject("Floor", typeof(BoxCollider));
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.GetComponent<BoxCollider>().size = new Vector3(10, 1, 10);
        var lamp = new GameObject("Lamp").AddComponent<FixturePlacer>();
        lamp.transform.position = new Vector3(1, 5, 1);
        // castDir carries both direction and length: 10 units down from y 5 reaches the floor's
        // top at y 0 (centre -0.5, height 1), so the lamp ends at 0 plus placeOffset 0.25 with x
        // and z unchanged.
        lamp.castDir = Vector3.down * 10;
        lamp.placeOffset = 0.25f;
        lamp.Place();
        Assert.Equal(new Vector3(1, 0.25f, 1), lamp.transform.position);
    }

    [Fact]
    public void MaterialReplacerSwapsTheMaterialsOfTheNamedObjects()
    {
        TestData.Start();
        var house = new GameObject("House");
        foreach (var name in new[] { "Window_L", "Window_R", "Door" })
            new GameObject(name, typeof(MeshRenderer)).transform.SetParent(house.transform);
        var glass = new Material("Glass");
        var replacer = new GameObject("Replacer").AddComponent<MaterialReplacer>();
        replacer.root = house.transform;
        // The test expects lowercase "window" to match Window_L and Window_R, while Door is left
        // with no material (null).
        replacer.replacements = new[] { new MaterialReplacer.MaterialReplacement { objectName = "window", material = glass } };
        replacer.ReplaceMaterials();
        var mats = house.GetComponentsInChildren<MeshRenderer>().Select(r => r.sharedMaterial).ToArray();
        Assert.Equal(new[] { glass, glass, null }, mats);
    }

    [Fact]
    public void ScreenshotAnimationCaptureWritesItsNumberedFrames()
    {
        string dir = TestData.Start();
        var capture = new GameObject("Capture").AddComponent<ScreenshotAnimationCapture>();
        capture.path = dir;
        capture.imageName = "Frame";
        // Three captures are requested, and after five frames exactly three files exist, numbered
        // from 0.
        capture.maxCaptures = 3;
        Game.Frames(5);
        Assert.Equal(new[] { "Frame_0.png", "Frame_1.png", "Frame_2.png" }, Directory.GetFiles(dir, "Frame_*").Select(Path.GetFileName).OrderBy(f => f));
    }
}
