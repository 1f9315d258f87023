// The host's stand-in for the authored mission scenes: each is built in code as a blank placeholder
// that holds the objects, components, fields and transform names the game's code looks up, and no
// art (blank meshes, materials, textures and silent clips).
using System.Collections.Generic;
using SovereignStorm;
using UnityEngine;
using UnityEngine.AI;

namespace SovereignStorm.Example
{
    public static class PlaceholderScenes
    {
        static readonly Shader Lit = Shader.Find("Universal Render Pipeline/Lit");

        public static void Register()
        {
            for (int i = 0; i < CampaignFlow.Scenes.Length; i++)
            {
                // The copy gives each lambda its own mission number; the for loop's i is one
                // variable shared by every iteration, so lambdas capturing it would all see its
                // final value, CampaignFlow.Scenes.Length.
                int mission = i;
                Engine.RegisterScene(CampaignFlow.Scenes[i], () => Build(mission));
            }
        }

        /// Low ground in the south, a ridge about 4 high from z 60, as the mission coordinates assume.
        public static float Height(float x, float z) { float t = Mathf.InverseLerp(50f, 60f, z); return 4f * t * t * (3 - 2 * t); }

        /// <summary>
        /// Builds one mission, where mission is the scene's index in CampaignFlow.Scenes. Only two
        /// things depend on it: mission 1 moves the enemy relay next to flow.Objective and protects
        /// it, and mission 2 adds the wetland water. Every position gets its y from Height, so
        /// everything rests on the ground the terrain heightmap draws.
        /// </summary>
        static void Build(int mission)
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>().fieldOfView = 30;
            camera.AddComponent<AudioListener>();
            // The focus at x 24, z 30 lies by the player's starting riflemen and tank, which are
            // placed further down at x 22 to 28, z 22 to 29.
            camera.AddComponent<RtsCamera>().focus = new Vector3(24, 0, 30);

            var terrain = BuildTerrain();
            // Unit prefabs are parented under this inactive object, so the templates are not
            // active in the hierarchy; only the copies that Place instantiates without a parent
            // take part.
            var assets = new GameObject("Placeholder assets (not in play)"); assets.SetActive(false);
            var battle = new GameObject("Battle");
            var session = battle.AddComponent<BattleSession>();
            var bases = battle.AddComponent<BaseManager>();
            var orders = battle.AddComponent<RtsOrders>();
            var flow = battle.AddComponent<CampaignFlow>();
            battle.AddComponent<CampaignChecks>();
            var director = battle.AddComponent<EnemyDirector>();
            // Set before the enemy relay below reads flow.Objective.
            flow.mission = mission;
            session.Base = bases; session.orders = orders; session.campaign = flow;
            session.selectionMaterial = Blank("Selection", new Color(.1f, .8f, 1));
            session.tracerMaterial = Blank("Tracer", new Color(1, .8f, .4f));
            session.muzzleMaterial = Blank("Muzzle flash", Color.white);
            session.impactMaterial = Blank("Impact", Color.white);
            session.destructionMaterial = Blank("Destruction", Color.white);
            session.destructionMaterial.mainTexture = new Texture2D(4, 4) { name = "Destruction atlas" };
            // Lengths are in seconds: the 1.2 second rifle shot, for example, becomes 57600 mono
            // samples at 48000 Hz.
            session.rifle = Clip("Rifle shot", 1.2f); session.cannon = Clip("Cannon shot", 2.5f);
            session.command = Clip("Command", .3f); session.selectionSound = Clip("Selection", .3f);
            session.deniedSound = Clip("Denied", .3f); session.deployedSound = Clip("Deployed", .5f);
            session.defeatSound = Clip("Defeat", 2f); session.destructionSound = Clip("Destruction", 3f);
            session.music = Clip("Tactical music", 12f); session.combatMusic = Clip("Combat music", 12f);
            session.victoryMusic = Clip("Victory music", 6f);
            session.bodyFont = new Font("Body"); session.titleFont = new Font("Title");
            director.raidAlert = Clip("Raid alert", 2f);

            var playerRifle = Unit(assets, "Rifleman / player", true, false);
            var playerTank = Unit(assets, "Battle tank / player", true, true);
            var enemyRifle = Unit(assets, "Rifleman / enemy", false, false);
            var enemyTank = Unit(assets, "Battle tank / enemy", false, true);
            // Both arrays list the rifleman first and the tank second; the session receives the
            // player pair and the director the enemy pair.
            session.prefabs = new[] { playerRifle, playerTank };
            director.prefabs = new[] { enemyRifle, enemyTank };

            // The open ground at x 35 to 60, z 18 to 50 is where the checks stage their fixtures.
            Structure("Vehicle depot", "depot", true, new Vector3(7, 0, 20));
            Structure("Reactor", "reactor", true, new Vector3(28, 0, 40));
            Structure("Command relay", "relay", true, new Vector3(12, 0, 32));
            Structure("Enemy reactor", "reactor", false, new Vector3(80, 0, 64));
            Structure("Enemy vehicle depot", "depot", false, new Vector3(62, 0, 76));
            // In mission 1 the enemy relay stands at flow.Objective offset by +6 on x and -2 on z;
            // in every other mission it sits at (70, 0, 72), beside the other enemy structures.
            var relay = Structure("Enemy relay", "relay", false, mission == 1 ? flow.Objective + new Vector3(6, 0, -2) : new Vector3(70, 0, 72));
            // Only the mission 1 relay is marked ObjectiveProtected; the flag is written as false
            // on the others.
            relay.GetComponent<MissionStructure>().ObjectiveProtected = mission == 1;

            // Four riflemen stand on a 3 by 3 square at x 22 and 25, z 26 and 29, and the tank at
            // (28, 22); all lie south of z 48, so Place turns them to face +z.
            foreach (var p in new[] { new Vector3(22, 0, 26), new Vector3(25, 0, 26), new Vector3(22, 0, 29), new Vector3(25, 0, 29) }) Place(playerRifle, p);
            Place(playerTank, new Vector3(28, 0, 22));
            // The enemy force at z 78 to 82 lies north of z 48, so Place turns it to face -z. It
            // also stands on top of the ridge, since Height gives 4 for any z of 60 or more.
            foreach (var p in new[] { new Vector3(44, 0, 78), new Vector3(48, 0, 78), new Vector3(52, 0, 78), new Vector3(46, 0, 81) }) Place(enemyRifle, p);
            Place(enemyTank, new Vector3(50, 0, 82));

            // Twelve boulders stand in two columns, i 0 to 5 at x 6 and i 6 to 11 at x 90. z = 12
            // + (i % 6) * 14 gives 12, 26, 40, 54, 68 and 82 on each side. Even i use boulder_01
            // and odd i use boulder_02, so the source alternates down each column.
            for (int i = 0; i < 12; i++)
                Landmark(i % 2 == 0 ? "boulder_01" : "boulder_02", new Vector3(i < 6 ? 6 : 90, 0, 12 + (i % 6) * 14));
            if (mission == 2) Water(terrain);
        }

        /// <summary>
        /// Builds a 96 by 96 terrain, 12 high, whose heightmap samples Height, and gives it a
        /// collider on the same data.
        /// </summary>
        static Terrain BuildTerrain()
        {
            var data = new TerrainData { heightmapResolution = 257, size = new Vector3(96, 12, 96) };
            int n = data.heightmapResolution; var heights = new float[n, n];
            // The 257 samples per side span 96 units, so one step is 96 / 256 = 0.375. SetHeights
            // takes fractions of size.y, hence the division by 12, so the ridge top at 4 becomes
            // 0.333. The array is indexed [z, x], with each row running along the z axis, as
            // TerrainData expects.
            for (int z = 0; z < n; z++) for (int x = 0; x < n; x++) heights[z, x] = Height(x * 96f / (n - 1), z * 96f / (n - 1)) / 12f;
            data.SetHeights(0, 0, heights);
            data.terrainLayers = new[] { Layer("Ground"), Layer("Ridge"), Layer("Bank") };
            var go = new GameObject("Terrain");
            var terrain = go.AddComponent<Terrain>(); terrain.terrainData = data;
            go.AddComponent<TerrainCollider>().terrainData = data;
            return terrain;
        }

        /// <summary>
        /// Each layer's textures take the layer's name, and the normal map adds " normal", for
        /// example "Ridge normal".
        /// </summary>
        static TerrainLayer Layer(string name) => new TerrainLayer { name = name, diffuseTexture = new Texture2D(4, 4) { name = name }, normalMapTexture = new Texture2D(4, 4) { name = name + " normal" } };

        static Material Blank(string name, Color color)
        {
            var m = new Material(Lit) { name = name }; m.SetColor("_BaseColor", color); return m;
        }

        /// <summary>
        /// Always mono at 48000 Hz, with seconds * 48000 samples, rounded. No sample data is
        /// written, so every clip is silent.
        /// </summary>
        static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, Mathf.RoundToInt(seconds * 48000), 1, 48000, false);

        /// A box mesh of the given size standing on its origin.
        static Mesh Box(Vector3 size, int materials = 1)
        {
            // Each face gets its own four vertices, 24 in all, so faces share no vertex, and the
            // triangle indices follow that layout.
            var v = new List<Vector3>(); var t = new List<int>();
            Vector3 h = size * .5f;
            // Each row lists one face's four corner indices in Corner's numbering. The first row
            // is the face at z = -h.z (corners 0 to 3) and the second is the face at z = +h.z.
            int[][] faces = { new[] { 0, 1, 2, 3 }, new[] { 5, 4, 7, 6 }, new[] { 4, 0, 3, 7 }, new[] { 1, 5, 6, 2 }, new[] { 3, 2, 6, 7 }, new[] { 4, 5, 1, 0 } };
            // Bit value 2 picks top (size.y) or bottom (0), and bit value 4 picks +h.z or -h.z. x
            // is +h.x when exactly one of bit values 1 and 2 is set. Traced: 0 gives (-h.x, 0,
            // -h.z), 1 gives (+h.x, 0, -h.z), 2 gives (+h.x, size.y, -h.z) and 3 gives (-h.x,
            // size.y, -h.z), so indices 0 to 3 go round one face in order.
            Vector3 Corner(int i) => new Vector3((i & 1) == 0 ^ (i & 2) == 0 ? h.x : -h.x, (i & 2) == 0 ? 0 : size.y, (i & 4) == 0 ? -h.z : h.z);
            foreach (var f in faces)
            {
                int b = v.Count; foreach (int i in f) v.Add(Corner(i));
                // Two triangles per face, (b, b+1, b+2) and (b, b+2, b+3), split the quad along
                // the diagonal from its first to its third corner.
                t.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
            }
            var mesh = new Mesh { name = "Placeholder box" }; mesh.SetVertices(v);
            // The same triangle list goes into every submesh, so each material slot draws the
            // whole box. Unit and Structure ask for 2 to match their two materials, while Landmark
            // keeps the default 1.
            mesh.subMeshCount = materials; for (int i = 0; i < materials; i++) mesh.SetTriangles(t, i);
            return mesh;
        }

        /// <summary>
        /// Creates a named child of parent. SetParent with false keeps the new object's local
        /// values, and the local offset is then set directly.
        /// </summary>
        static Transform Node(string name, Transform parent, Vector3 local)
        {
            var t = new GameObject(name).transform; t.SetParent(parent, false); t.localPosition = local; return t;
        }

        /// <summary>
        /// Builds one unit template from a NavMeshAgent, a box collider and an RtsUnit. It adds a
        /// Visual child that holds the Animator, the two-material body and the named transforms for
        /// the muzzle and skeleton.
        /// </summary>
        static GameObject Unit(GameObject assets, string name, bool player, bool tank)
        {
            // Layer 8 is set on the root and on Visual only; the deeper nodes keep the default
            // layer 0.
            var root = new GameObject(name) { layer = 8 };
            root.transform.SetParent(assets.transform, false);
            var agent = root.AddComponent<NavMeshAgent>();
            agent.speed = tank ? 4.2f : 3.5f; agent.radius = tank ? 1.4f : .45f; agent.stoppingDistance = .2f;
            var box = root.AddComponent<BoxCollider>();
            // The centre is raised by half the height so the box stands on the origin: the tank's
            // box is 1.8 high, so its centre sits at y 0.9.
            box.size = tank ? new Vector3(2.6f, 1.8f, 4f) : new Vector3(.8f, 1.8f, .8f); box.center = new Vector3(0, box.size.y * .5f, 0);
            var unit = root.AddComponent<RtsUnit>();
            unit.playerControlled = player; unit.vehicle = tank;
            // Only tanks override health, damage, range, fire interval and turn rate; riflemen
            // keep RtsUnit's own defaults.
            if (tank) { unit.maxHealth = unit.health = 420; unit.damage = 35; unit.range = 13; unit.fireInterval = 1.6f; unit.turnDegreesPerSecond = 90; }
            var visual = Node("Visual", root.transform, Vector3.zero); visual.gameObject.layer = 8;
            unit.visualRoot = visual;
            // The Animator defined in this program picks the last state whose float is at or above
            // its minimum. Speed 0.3 selects Walk and 0.6 selects Run. Anything below 0.1 falls
            // back to Idle, which has no parameter and so always matches.
            var controller = new RuntimeAnimatorController
            {
                name = tank ? "Tank controller" : "Rifleman controller",
                layerNames = new[] { "Base Layer", "Weapon" }, layerWeights = new[] { 1f, 1f },
                floatParameters = new[] { "Speed", "Gait", "RunGait" }, boolParameters = new[] { "Firing" }, triggerParameters = new[] { "Shot" },
                states = new[]
                {
                    new RuntimeAnimatorController.State { name = "Idle", clip = new AnimationClip { name = "Idle", length = 2 } },
                    new RuntimeAnimatorController.State { name = "Walk", parameter = "Speed", minimum = .1f, clip = new AnimationClip { name = "Walk", length = 1 } },
                    new RuntimeAnimatorController.State { name = "Run", parameter = "Speed", minimum = .55f, clip = new AnimationClip { name = "Run", length = 1 } },
                },
            };
            var animator = visual.gameObject.AddComponent<Animator>(); animator.runtimeAnimatorController = controller;
            unit.animator = animator;
            var body = Node(tank ? "Hull" : "Body", visual, Vector3.zero);
            var skin = body.gameObject.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = Box(tank ? new Vector3(2.6f, 1.6f, 4f) : new Vector3(.6f, 1.8f, .4f), 2);
            // These two materials fill the mesh's two submeshes. Player units are blue and enemy
            // units red, and the detail grey is the same for both.
            skin.sharedMaterials = new[] { Blank("Team colour", player ? new Color(.1f, .3f, .9f) : new Color(.8f, .1f, .1f)), Blank("Detail", new Color(.3f, .3f, .28f)) };
            // Transform names in both branches are kept exactly as written, including the
            // lower-case turret with a capitalised Turret under it. The tank muzzle sits 2.8
            // forward and 0.2 up from Turret, whose parent is at the hull top, 1.6 up.
            if (tank)
            {
                var turret = Node("turret", visual, new Vector3(0, 1.6f, -.2f));
                var gun = Node("Turret", turret, Vector3.zero);
                unit.muzzle = Node("Muzzle", gun, new Vector3(0, .2f, 2.8f));
            }
            else
            {
                // The rifleman's nodes hang from Hips, 1 unit up. The muzzle ends 0.6 forward of
                // Launcher, which sits on the WeaponMount under the right shoulder.
                var hips = Node("Hips", visual, new Vector3(0, 1f, 0));
                var shoulder = Node("Shoulder_Arm_R", hips, new Vector3(.2f, .45f, 0));
                Node("Arm_Twist_R", shoulder, new Vector3(0, -.15f, .1f));
                var mount = Node("WeaponMount", shoulder, new Vector3(-.1f, -.1f, .3f));
                var launcher = Node("Launcher", mount, Vector3.zero);
                Node("Def_Hand_R", launcher, new Vector3(0, -.05f, 0));
                Node("Def_Palm_L", launcher, new Vector3(0, -.05f, .3f));
                unit.muzzle = Node("Muzzle", launcher, new Vector3(0, 0, .6f));
                Node("head", hips, new Vector3(0, .65f, 0));
                Node("Calf_Twist_L", hips, new Vector3(-.12f, -.5f, 0)); Node("Calf_Twist_R", hips, new Vector3(.12f, -.5f, 0));
                Node("foot.L", visual, new Vector3(-.12f, 0, 0)); Node("foot.R", visual, new Vector3(.12f, 0, 0));
                Node("Toe_L_4", visual, new Vector3(-.12f, 0, .1f));
            }
            return root;
        }

        /// <summary>
        /// Sets the copy on the ground with Height and faces it across the map: at z above 48 it
        /// looks along -z, otherwise along +z. The prefab's own position is not used, since
        /// Instantiate is given p.
        /// </summary>
        static void Place(GameObject prefab, Vector3 p)
        {
            // For example, z 55 gives t 0.5 and a height of 4 * 0.25 * 2 = 2. z at or below 50
            // gives 0, and z at or above 60 gives 4, because InverseLerp clamps t to 0..1.
            p.y = Height(p.x, p.z);
            Object.Instantiate(prefab, p, Quaternion.LookRotation(p.z > 48 ? Vector3.back : Vector3.forward));
        }

        /// <summary>
        /// Builds a 6.4 by 6.4 by 3 block with role and owner set on its MissionStructure. The
        /// collider and the carving NavMeshObstacle share one size and centre, so units path around
        /// exactly the block they collide with.
        /// </summary>
        static GameObject Structure(string name, string role, bool player, Vector3 p)
        {
            var go = new GameObject(name); p.y = Height(p.x, p.z); go.transform.position = p;
            var structure = go.AddComponent<MissionStructure>(); structure.role = role; structure.PlayerOwned = player;
            var size = new Vector3(6.4f, 3f, 6.4f);
            var box = go.AddComponent<BoxCollider>(); box.size = size; box.center = new Vector3(0, size.y * .5f, 0);
            var obstacle = go.AddComponent<NavMeshObstacle>();
            obstacle.shape = NavMeshObstacleShape.Box; obstacle.size = size; obstacle.center = box.center; obstacle.carving = true;
            go.AddComponent<MeshFilter>().sharedMesh = Box(size, 2);
            // The second material is the same blue for every structure, whatever its owner.
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { Blank("Structure", new Color(.35f, .36f, .34f)), Blank("Team panel", new Color(.1f, .3f, .9f)) };
            return go;
        }

        /// <summary>
        /// Builds one boulder: a 3 by 2.5 by 3 box mesh shared by a MeshCollider on the root and a
        /// renderer on the LOD0 child. It adds a carving obstacle of the same size, a single LOD
        /// and an EnvironmentLandmark that points at the collider and the LODGroup.
        /// </summary>
        static void Landmark(string source, Vector3 p)
        {
            // The name carries the source and z, for example "Landmark / boulder_01 / 12"; y is
            // set after the name is built, which does not change z.
            var go = new GameObject("Landmark / " + source + " / " + p.z); p.y = Height(p.x, p.z); go.transform.position = p;
            var mesh = Box(new Vector3(3, 2.5f, 3));
            var body = go.AddComponent<MeshCollider>(); body.sharedMesh = mesh;
            var obstacle = go.AddComponent<NavMeshObstacle>();
            // The centre at 1.25 is half the 2.5 height, matching the box mesh, which stands on
            // its origin.
            obstacle.shape = NavMeshObstacleShape.Box; obstacle.size = new Vector3(3, 2.5f, 3); obstacle.center = new Vector3(0, 1.25f, 0); obstacle.carving = true;
            var visual = Node("LOD0", go.transform, Vector3.zero);
            visual.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            var material = Blank("Landmark", new Color(.4f, .38f, .33f));
            material.SetTexture("_BaseMap", new Texture2D(4, 4)); material.SetTexture("_BumpMap", new Texture2D(4, 4));
            var renderer = visual.gameObject.AddComponent<MeshRenderer>(); renderer.sharedMaterial = material;
            // One LOD with a 0.05 screen-relative height: the boulder renders until it covers less
            // than 5% of the screen height, and is then culled.
            var detail = go.AddComponent<LODGroup>(); detail.SetLODs(new[] { new LOD(.05f, new Renderer[] { renderer }) });
            var landmark = go.AddComponent<EnvironmentLandmark>(); landmark.sourceAsset = source; landmark.body = body; landmark.detail = detail;
        }

        /// A flat grid over the map at the wetland water level, its depth baked into uv2 and its
        /// vertex alpha, as the water review reads them.
        static void Water(Terrain terrain)
        {
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            var go = new GameObject("Wetland water / depth-faded artwork V15") { layer = 2 };
            var v = new List<Vector3>(); var depth = new List<Vector2>(); var colors = new List<Color>(); var t = new List<int>();
            // 25 by 25 vertices cover 96 units, one every 96 / 24 = 4 units, all at height 0.55.
            const int n = 25;
            for (int z = 0; z < n; z++) for (int x = 0; x < n; x++)
                {
                    var p = new Vector3(x * 96f / (n - 1), .55f, z * 96f / (n - 1)); v.Add(p);
                    // Depth is the water level minus the ground under the vertex. Ground at 0
                    // gives d 0.55 and alpha 1, since 0.55 / 0.4 clamps to 1; ground at 0.35 gives
                    // d 0.2 and alpha 0.5. On the ridge at 4, d is -3.45: it stays unclamped in
                    // uv2, while alpha clamps to 0.
                    float d = .55f - terrain.SampleHeight(p); depth.Add(new Vector2(d, 0)); colors.Add(new Color(1, 1, 1, Mathf.Clamp01(d / .4f)));
                    // Each vertex past the first row and column closes a quad with its left, lower
                    // and lower-left neighbours. At x 1, z 1, i is 26 and the triangles are (0,
                    // 25, 26) and (0, 26, 1).
                    if (x > 0 && z > 0) { int i = z * n + x; t.AddRange(new[] { i - n - 1, i - 1, i, i - n - 1, i, i - n }); }
                }
            var mesh = new Mesh { name = "Wetland water" }; mesh.SetVertices(v); mesh.uv2 = depth.ToArray(); mesh.colors = colors.ToArray(); mesh.SetTriangles(t, 0);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var material = Blank("Wetland water", new Color(.09f, .25f, .33f)); material.SetTexture("_BaseMap", new Texture2D(4, 4));
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            go.AddComponent<ArtWaterMotion>();
        }
    }
}
