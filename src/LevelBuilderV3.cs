/*
 * Builds one playable level from a hierarchical XML file, creating scenery, birds, colliders,
 * spawn points, harbors, treasure deposits, cannons and flags, and adding them to the current game
 * state or the global quadtree. CreateLevel resets the shared static state and loads birds.xml and
 * defenceCannons.xml into prototype tables. CreateNodes then walks the level tree recursively, and
 * each nested "node" element shifts the coordinates of everything beneath it. Cargo triggers
 * gathered during the walk later become island triggers and buoy rings, and HUDs and name links
 * are resolved after the walk. Because all state is static, builds must not overlap, and errors
 * surface as one exception naming the level file.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Piratfisk.DefenceCannons;
using Piratfisk.Birds;
using Piratfisk.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    /**
     * @brief A parser for loading level configuration files in a hierarchical
     * XML format.
     * 
     * File buiders itterate the document nodes and creates game objects based
     * on their attributes. Attributes are overridden by lower nodes in the
     * hierarchy. The root node is level and valid child nodes are:
     *  image, bateyes, animation, particle, birds, eagle, solid, spawn,
     *  harbor, deposit, cannon, flag, node.
     * The node, harbor and deposit nodes may have child nodes. Shared
     * attributes are: x, y and layer.
     */

    class LevelBuilderV3
    {
        // Birds
        static Animation s_leaderFlapAnimation;
        /// <summary>
        /// Set by LoadConfigFiles from the leader element of birds.xml; every eagle receives new
        /// Animation objects built from these, not the stored instances themselves.
        /// </summary>
        static Animation s_leaderIdleAnimation;
        static float s_leaderMinFlapDelay;
        static float s_leaderMaxFlapDelay;
        /// <summary>
        /// Seagull settings from birds.xml, copied into each seagull in the same way as the leader
        /// settings.
        /// </summary>
        static Animation s_seagullFlapAnimation;
        static Animation s_seagullIdleAnimation;
        static float s_seagullMinFlapDelay;
        static float s_seagullMaxFlapDelay;
        /// <summary>
        /// Bats have only a flap animation; CreateOneBird passes it as both flap and idle and uses
        /// fixed delays instead of configured ones.
        /// </summary>
        static Animation s_batFlapAnimation;

        // External XML parameters (cannons, cannon balls...)
        static Dictionary<String, ImageObject> s_projectileImages;
        /// <summary>
        /// Ball prototypes keyed by the ball's name attribute; level cannons reach them only
        /// through a cannon prototype's projectile attribute. The image table above is keyed by
        /// full texture path, so balls that use the same imageSrc share one ImageObject.
        /// </summary>
        static Dictionary<String, CannonBall> s_projectilePrototypes;
        /// <summary>
        /// Keyed by the image element's name and looked up by a cannon's image attribute; it must
        /// be filled before the cannons section is parsed.
        /// </summary>
        static Dictionary<String, CannonImageData> s_cannonImages;
        /// <summary>
        /// Keyed by the cannon's name attribute; CreateCannons looks up a level cannon's type
        /// attribute here and throws KeyNotFoundException for an unknown type.
        /// </summary>
        static Dictionary<String, DefenceCannon> s_cannonPrototypes;

        /// <summary>
        /// Pairs a trigger circle with the island strategy that reacts to it. Entries are collected
        /// during the node walk and turned into IslandTrigger objects only after the whole tree has
        /// been read.
        /// </summary>
        struct CollisionData
        {
            public CollisionObject collidable;
            public IslandStrategy strategy;

            public CollisionData(CollisionObject pCollidable, IslandStrategy pStrategy)
            {
                collidable = pCollidable;
                strategy = pStrategy;
            }
        }

        /// <summary>
        /// Holds the base and tower images and the projectile spawn offset for one named cannon
        /// look in defenceCannons.xml.
        /// </summary>
        struct CannonImageData
        {
            public ImageObject BaseImage;
            public ImageObject CannonImage;
            public float SpawnOffset;
        }

        // Provide the same ship and harbor objects to both the HUD and the island triggers
        static Ship[] s_ships;
        /// <summary>
        /// Four slots indexed by player id minus one, filled by CreateHarbors. A slot stays null if
        /// the level has no harbor for that player, and the HUD for that player then receives null.
        /// </summary>
        static HarborIsland[] s_harbors;

        /// <summary>
        /// One flag per player slot, used so that CreateSpawns can reject a second spawn point for
        /// the same player.
        /// </summary>
        static bool[] s_spawnPointsActive;

        /// <summary>
        /// Every cargo trigger from both harbors and deposits, each with the island that owns it;
        /// CreateLevel consumes this list after the walk.
        /// </summary>
        static List<CollisionData> s_treasureHarborCollidables;
        /// <summary>
        /// Only deposit cargo triggers, kept separately so CreateLevel can draw treasure buoys
        /// around them.
        /// </summary>
        static List<CollisionObject> s_treasureIslandAreas;

        /// <summary>
        /// s_links maps a deposit's link attribute to that deposit, and s_named maps an animation's
        /// name to the animation. Both use indexer assignment, so a repeated key keeps the last
        /// object read. CreateLinks joins the two after the walk.
        /// </summary>
        static Dictionary<String, GameObject> s_links = new Dictionary<string, GameObject>();
        static Dictionary<String, GameObject> s_named = new Dictionary<string, GameObject>();


        // No instantiation
        private LevelBuilderV3() { }

        /**
         * @brief Clears several attributes of this static class in order to
         * allow it to be used many times during a game session.
         */

        static void Clear()
        {
            // Only the harbor registry and the link tables are reset here; CreateLevel reassigns
            // the other static collections itself right after calling Clear.
            for (int i = 0; i < GameSettings.PlayerHarbors.Length; ++i)
            {
                GameSettings.PlayerHarbors[i] = null;
            }
            s_links.Clear();
            s_named.Clear();
        }


        /**
         * @brief The first method that loads the file, identifies the root
         * node by name and then starts creating game objects. Exceptions are
         * rethrown with the name of the level file added.
         */
        
        public static void CreateLevel(String fileName, ref Ship[] ships)
        {
            // Every failure inside, including XML load errors, number parsing and dictionary
            // lookups, ends up at the catch below, which rethrows with the file name prepended to
            // the original message text.
            try
            {
                Clear();
                // The caller's array is stored as is, so the static table and the caller see the
                // same Ship objects, indexed by player id minus one.
                s_ships = ships;
                // Four slots fix the valid player ids at 1 to 4; CreateHarbors checks that range
                // explicitly.
                s_harbors = new HarborIsland[4];
                s_treasureIslandAreas = new List<CollisionObject>();
                s_spawnPointsActive = new bool[4];
                for (int i = 0; i < s_spawnPointsActive.Length; ++i)
                    s_spawnPointsActive[i] = false;
                s_treasureHarborCollidables = new List<CollisionData>();

                // This must run before the walk, because CreateBirdPattern, CreateGoldEagle and
                // CreateCannons read the animations and prototypes that it fills.
                LoadConfigFiles();

                XmlDocument document = new XmlDocument();
                document.Load(fileName);

                // Selecting from the document node matches only a root element named level.
                XmlNode rootNode = document.SelectSingleNode("level");
                // The root node must correspond to an object type that is a
                // final child to the game level object.
                if (rootNode == null)
                {
                    throw new Exception("Can't find the <level> node");
                }

                // The walk starts at offset zero, so coordinates on direct children of level are
                // absolute.
                CreateNodes(rootNode, 0.0f, 0.0f);
                // This runs after the walk because CreateHUDObject reads the harbor slots that
                // CreateHarbors fills.
                CreatePlayerObjects(rootNode);
                // Links are resolved after the whole tree is read, so a deposit may reference a
                // named animation that appears anywhere in the document, before or after it.
                CreateLinks();

                // Loop all of the collidables that contains islands.
                foreach (CollisionData i in s_treasureHarborCollidables)
                {
                    // Disable this collision object from being a physical one
                    i.collidable.Solid = false;
                    // Assign a trigger to all islands with ship movement
                    IslandTrigger islandTrigger = new IslandTrigger(i.strategy);
                    // Null ship slots are skipped; every non-null ship is subscribed to every
                    // island trigger's on and off events.
                    foreach(Ship j in ships)
                    {
                        if(j != null)
                        {
                            islandTrigger.OnTrigger += j.OnTriggeredArea;
                            islandTrigger.OffTrigger += j.OffTriggeredArea;
                        }
                    }

                    // Add the island collidable with trigger to the global quadtree
                    GameSettings.QuadTree.AddObject(i.collidable, islandTrigger);
                }

                // For each player harbor, every cargo circle gets its own ring of harbor buoys;
                // empty player slots are skipped.
                foreach (var i in GameSettings.PlayerHarbors)
                {
                    if (i != null)
                    {
                        foreach (var j in i.Area)
                        {
                            // The buoy count rounds the circumference divided by 45 to the nearest
                            // integer. For radius 100, the circumference is 628.3, 628.3/45 is
                            // 13.96, and adding 0.5 and truncating gives 14 buoys spaced about
                            // 0.449 radians apart. A radius below about 3.58 gives zero buoys, and
                            // the loop below then never runs.
                            float circumference = MathHelper.TwoPi * j.Radius;
                            int numBuoys = (int)(circumference / 45.0f + 0.5f);
                            float angleStep = MathHelper.TwoPi / numBuoys;

                            Animation anim = AnimationFactory.GetInstance().GetAnimation("harborBuoy");
                            BuoyGroup harborBuoy = new BuoyGroup(anim);
                            // Every harbor and treasure buoy group uses draw order 16, whatever
                            // the layer of the island that owns it.
                            harborBuoy.DrawOrder = 16;

                            for (int k = 0; k < numBuoys; ++k)
                            {
                                float angle = k * angleStep;
                                float rx = (float)Math.Cos(angle) * j.Radius;
                                float ry = (float)Math.Sin(angle) * j.Radius;
                                rx += j.Position.X;
                                ry += j.Position.Y;
                                Vector2 pos = new Vector2(rx, ry);
                                // The probe circle sits on the ring with the animation width as
                                // its size. A buoy is kept only when the quadtree query returns
                                // nothing, so ring positions that hit other collidables are left
                                // empty.
                                CollisionObject samp = new CollisionObject(pos, anim.Width, CollisionObject.CollisionGroup.SOLID);
                                List<CollisionObject> result = GameSettings.QuadTree.TestCollision(samp, 34u, j);
                                if (result.Count == 0)
                                {
                                    harborBuoy.Positions.Add(pos);
                                }
                            }
                            // The group is added even when every position was rejected.
                            PiratefishGame.CurrentState.AddObject(harborBuoy);
                        }
                    }
                }

                // Treasure rings use the same method with wider spacing of 50. For radius 100,
                // 628.3/50 is 12.57, which rounds to 13 buoys.
                foreach (var i in s_treasureIslandAreas)
                {
                    float circumference = MathHelper.TwoPi * i.Radius;
                    int numBuoys = (int)(circumference / 50.0f + 0.5f);
                    float angleStep = MathHelper.TwoPi / numBuoys;

                    Animation anim = AnimationFactory.GetInstance().GetAnimation("treasureBuoy");
                    BuoyGroup treasureBuoy = new BuoyGroup(anim);
                    treasureBuoy.DrawOrder = 16;

                    for (int k = 0; k < numBuoys; ++k)
                    {
                        float angle = k * angleStep;
                        float rx = (float)Math.Cos(angle) * i.Radius;
                        float ry = (float)Math.Sin(angle) * i.Radius;
                        rx += i.Position.X;
                        ry += i.Position.Y;
                        Vector2 pos = new Vector2(rx, ry);
                        CollisionObject samp = new CollisionObject(pos, anim.Width, CollisionObject.CollisionGroup.SOLID);
                        List<CollisionObject> result = GameSettings.QuadTree.TestCollision(samp, 34u, i);
                        if (result.Count == 0)
                        {
                            treasureBuoy.Positions.Add(pos);
                        }
                    }
                    PiratefishGame.CurrentState.AddObject(treasureBuoy);
                }
            }
            catch (Exception ex)
            {
                // Only the message text is carried into the new exception.
                throw new Exception("Error loading level " + fileName + "!\n" + ex.Message);
            }

        }

        /// <summary>
        /// Each deposit whose link matches a named animation gets that animation as its
        /// LinkedObject. A link with no matching name is skipped silently and its LinkedObject is
        /// left unset.
        /// </summary>
        private static void CreateLinks()
        {
            foreach (var item in s_links)
            {
                if (s_named.ContainsKey(item.Key))
                {
                    GameObject go = s_named[item.Key];
                    item.Value.LinkedObject = go;
                }
            }
        }
        /**
         * @brief Birds and defence cannon objects are constructed from
         * instances of external XML configuration files, so these need to be
         * loaded and parsed before creation. This method loads the XML file
         * birds.xml, that defines behaiviour paraneters for bird flock members
         * and the leader, and then loads the cannon configuration.
         * Errors are thrown to the calling process in case of formatting
         * issues.
         */

        static void LoadConfigFiles()
        {
            // The path is relative. GetAttribute returns an empty string for a missing attribute,
            // and ParseFloat then throws FormatException, so every delay attribute below is
            // effectively required.
            XmlDocument document = new XmlDocument();
            document.Load("birds.xml");

            XmlNode rootNode = document.SelectSingleNode("birds");
            // The root node must correspond to an object type that is a
            // final child to the game level object.
            if (rootNode == null)
            {
                throw new Exception("Can't find the root node in birds.xml");
            }

            // Casting with "as" means a match that is not an element is treated like a missing
            // node and produces the same error.
            XmlElement leaderNode = rootNode.SelectSingleNode("leader") as XmlElement;
            if (leaderNode == null)
            {
                throw new Exception("Can't use the <leader> node in birds.xml");
            }

            s_leaderFlapAnimation = AnimationFactory.GetInstance().GetAnimation(leaderNode.GetAttribute("flapAnimation"));
            s_leaderIdleAnimation = AnimationFactory.GetInstance().GetAnimation(leaderNode.GetAttribute("idleAnimation"));
            s_leaderMinFlapDelay = ParseFloat(leaderNode.GetAttribute("minFlapDelay"));
            s_leaderMaxFlapDelay = ParseFloat(leaderNode.GetAttribute("maxFlapDelay"));

            XmlElement seagullNode = rootNode.SelectSingleNode("seagull") as XmlElement;
            if (seagullNode == null)
            {
                throw new Exception("Can't use the <seagull> node in birds.xml");
            }

            s_seagullFlapAnimation = AnimationFactory.GetInstance().GetAnimation(seagullNode.GetAttribute("flapAnimation"));
            s_seagullIdleAnimation = AnimationFactory.GetInstance().GetAnimation(seagullNode.GetAttribute("idleAnimation"));
            s_seagullMinFlapDelay = ParseFloat(seagullNode.GetAttribute("minFlapDelay"));
            s_seagullMaxFlapDelay = ParseFloat(seagullNode.GetAttribute("maxFlapDelay"));

            XmlElement batNode = rootNode.SelectSingleNode("bat") as XmlElement;
            if (batNode == null)
            {
                throw new Exception("Can't use the <bat> node in birds.xml");
            }

            s_batFlapAnimation = AnimationFactory.GetInstance().GetAnimation(batNode.GetAttribute("flapAnimation"));

            // Cannon config is loaded as part of the same step, so one call prepares everything
            // that the node walk needs.
            LoadCannonConfig();
        }

        /**
         * @brief This method loads the XML defenceCannons.xml file, that
         * defines production parameters for cannon objects. Errors are thrown
         * to the calling process in case of formatting issues.
         */

        static void LoadCannonConfig()
        {
            // The sections are parsed in a fixed order: balls, then cannonImages, then cannons.
            // Cannons look up the first two by name, so that order must hold.
            XmlDocument document = new XmlDocument();
            document.Load("defenceCannons.xml");

            XmlNode rootNode = document.SelectSingleNode("defences");
            // The root node must correspond to an object type that is a
            // final child to the game level object.
            if (rootNode == null)
            {
                throw new Exception("Can't find the root node in defenceCannons.xml");
            }
            XmlNode ballsNode = rootNode.SelectSingleNode("balls");
            if (ballsNode == null)
            {
                throw new Exception("Can't find the <balls> node in defenceCannons.xml");
            }

            // Load all the cannon ball definitions
            s_projectileImages = new Dictionary<string, ImageObject>();
            // These tables are rebuilt on every level load, so prototypes never carry over from an
            // earlier level.
            s_projectilePrototypes = new Dictionary<string, CannonBall>();
            XmlNodeList ballNodes = ballsNode.SelectNodes("ball");
            foreach (XmlElement node in ballNodes)
            {
                Vector2 ballOrigin = Vector2.Zero;
                String ballName = node.GetAttribute("name");
                // Every texture path from this file is prefixed with the Textures folder, so the
                // XML holds paths relative to it.
                String ballSrc = "Textures\\" + node.GetAttribute("imageSrc");
                ballOrigin.X = ParseFloat(node.GetAttribute("originX"));
                ballOrigin.Y = ParseFloat(node.GetAttribute("originY"));
                float ballRadius = ParseFloat(node.GetAttribute("radius"));
                String fireEffect = node.GetAttribute("fireEffect");
                String hitEffect = node.GetAttribute("hitEffect");
                String waterSplashEffect = node.GetAttribute("waterSplashEffect");
                String groundSplashEffect = node.GetAttribute("groundSplashEffect");
                String trailEffect = node.GetAttribute("trailEffect");

                ImageObject sampler;
                // Only the first ball with a given imageSrc creates the image. A later ball with
                // the same source reuses that image, and its own originX and originY are ignored.
                if (!s_projectileImages.ContainsKey(ballSrc))
                {
                    sampler = new ImageObject(ballSrc, Vector2.Zero, ballOrigin);
                    s_projectileImages.Add(ballSrc, sampler);
                }
                else
                {
                    sampler = s_projectileImages[ballSrc];
                }
                ParticleSystem fireSys = null;
                ParticleSystem hitSys = null;
                ParticleSystem waterSplashSys = null;
                ParticleSystem groundSplashSys = null;
                ParticleSystem trailSys = null;
                // An empty or missing effect attribute leaves that particle system null instead of
                // calling the factory with an empty name.
                if (fireEffect.Length > 0)
                {
                    fireSys = ParticleFactory.Instance().CreateParticleSystem(fireEffect);
                }
                if (hitEffect.Length > 0)
                {
                    hitSys = ParticleFactory.Instance().CreateParticleSystem(hitEffect);
                }
                if (waterSplashEffect.Length > 0)
                {
                    waterSplashSys = ParticleFactory.Instance().CreateParticleSystem(waterSplashEffect);
                }
                if (groundSplashEffect.Length > 0)
                {
                    groundSplashSys = ParticleFactory.Instance().CreateParticleSystem(groundSplashEffect);
                }
                if (trailEffect.Length > 0)
                {
                    trailSys = ParticleFactory.Instance().CreateParticleSystem(trailEffect);
                }
                CannonBall cannonBall =
                    new CannonBall(
                    sampler,
                    ballRadius,
                    fireSys,
                    hitSys,
                    waterSplashSys,
                    groundSplashSys,
                    trailSys);
                // Dictionary.Add throws ArgumentException on a repeated ball name, and that aborts
                // the level load.
                s_projectilePrototypes.Add(ballName, cannonBall);
            }

            // Load the cannon image definitions
            XmlNode cannonImagesNode = rootNode.SelectSingleNode("cannonImages");
            if (cannonImagesNode == null)
            {
                throw new Exception("Can't find the <cannonImages> node in defenceCannons.xml");
            }
            // Each image entry needs a base child and a tower child; a missing one throws an error
            // that names the entry.
            s_cannonImages = new Dictionary<string, CannonImageData>();
            XmlNodeList cannonImageNodes = cannonImagesNode.SelectNodes("image");
            foreach (XmlElement node in cannonImageNodes)
            {
                String name = node.GetAttribute("name");

                XmlElement baseNode = node.SelectSingleNode("base") as XmlElement;
                if (baseNode == null)
                {
                    throw new Exception("Can't find the <cannonImages/image/base> node in the node named "
                        + name + " in defenceCannons.xml");
                }
                Vector2 baseOrigin = Vector2.Zero;
                String baseSrc = "Textures\\" + baseNode.GetAttribute("imageSrc");
                baseOrigin.X = ParseFloat(baseNode.GetAttribute("originX"));
                baseOrigin.Y = ParseFloat(baseNode.GetAttribute("originY"));

                XmlElement cannonNode = node.SelectSingleNode("tower") as XmlElement;
                if (cannonNode == null)
                {
                    throw new Exception("Can't find the <cannonImages/image/tower> node in the node named "
                        + name + " in defenceCannons.xml");
                }
                Vector2 cannonOrigin = Vector2.Zero;
                String cannonSrc = "Textures\\" + cannonNode.GetAttribute("imageSrc");
                cannonOrigin.X = ParseFloat(cannonNode.GetAttribute("originX"));
                cannonOrigin.Y = ParseFloat(cannonNode.GetAttribute("originY"));
                // spawnOffset is read from the tower element, not the base, and is required like
                // the origins.
                float spawn = ParseFloat(cannonNode.GetAttribute("spawnOffset"));

                CannonImageData data;
                data.BaseImage = new ImageObject(baseSrc, Vector2.Zero, baseOrigin);
                data.CannonImage = new ImageObject(cannonSrc, Vector2.Zero, cannonOrigin);
                data.SpawnOffset = spawn;

                // A duplicate image name throws ArgumentException here.
                s_cannonImages.Add(name, data);
            }

            // Load the actual cannon definitions
            XmlNode cannonsNode = rootNode.SelectSingleNode("cannons");
            if (cannonsNode == null)
            {
                throw new Exception("Can't find the <cannons> node in defenceCannons.xml");
            }
            // Each cannon's image and projectile must name entries parsed above; an unknown name
            // throws KeyNotFoundException from the indexers below.
            s_cannonPrototypes = new Dictionary<string, DefenceCannon>();
            XmlNodeList cannonNodes = cannonsNode.SelectNodes("cannon");
            foreach (XmlElement node in cannonNodes)
            {
                String name = node.GetAttribute("name");
                String imageName = node.GetAttribute("image");
                String cannonBallName = node.GetAttribute("projectile");
                float turnSpeed = ParseFloat(node.GetAttribute("turnSpeed"));
                float range = ParseFloat(node.GetAttribute("range"));
                float arc = ParseFloat(node.GetAttribute("arc"));
                float reloadTime = ParseFloat(node.GetAttribute("reloadTime"));
                int damage = ParseInt(node.GetAttribute("damage"));
                float projectileSpeed = ParseFloat(node.GetAttribute("projectileSpeed"));
                String fireSound = node.GetAttribute("fireSound");

                // The prototype shares the looked-up ImageObjects and CannonBall; CreateCannons
                // clones only the tower image when it places a cannon.
                CannonImageData imageData = s_cannonImages[imageName];
                CannonBall ball = s_projectilePrototypes[cannonBallName];
                DefenceCannon cannonAi = new DefenceCannon(
                    imageData.BaseImage,
                    imageData.CannonImage,
                    fireSound,
                    imageData.SpawnOffset,
                    turnSpeed,
                    range,
                    arc,
                    reloadTime,
                    damage,
                    projectileSpeed,
                    ball);
                s_cannonPrototypes.Add(name, cannonAi);
            }
        }

        /**
         * @brief Create all of the player triggered game objects based on 
         * definitions found in attributes in the XML node as far down in the 
         * node tree as possible.
         *
         * @param parentNode Parent of all player nodes
         */

        static void CreatePlayerObjects(XmlNode parentNode)
        {
            // Look for the players node
            XmlNode players = parentNode.SelectSingleNode("players");
            // The players element must be a direct child of the level root.
            if (players == null)
            {
                throw new Exception("Can't find the <players> node");
            }
            
            XmlNodeList playerList = players.SelectNodes("player");
            foreach (XmlElement node in playerList)
            {
                int playerID = ParseInt(node.GetAttribute("id"));
                // This only rejects ids larger than the number of player elements. For example,
                // ids 1 and 3 among two players fail because 3 is greater than 2. Duplicates or
                // ids below 1 are not caught here.
                if (playerID > playerList.Count)
                {
                    throw new Exception("Gap in the player IDs inside the <players> node");
                }
                // Each player element must contain a hud child; the HUD is tied to the ship and
                // harbor in slot id minus one.
                CreateHUDObject(node, playerID);
            }
        }

        static void CreateHUDObject(XmlNode parentNode, int playerID)
        {
            XmlElement node = parentNode.SelectSingleNode("hud") as XmlElement;
            if (node == null)
            {
                throw new Exception("Can't find the <hud> node");
            }
            float x = ParseFloat(node.GetAttribute("x"));
            float y = ParseFloat(node.GetAttribute("y"));
            int layer = ParseInt(node.GetAttribute("layer"));

            // Both arrays are indexed by id minus one. The harbor slot is null if the level
            // defined no harbor for this player.
            HUDObject hud = new HUDObject(s_ships[playerID - 1], s_harbors[playerID - 1]);
            hud.Position = new Vector2(x, y);
            hud.DrawOrder = layer;
            PiratefishGame.CurrentState.AddObject(hud);
        }
        /**
         * @brief A recursive funcion that creates game objects for every node
         * in the hirarchical documents and calls itself for all child nodes.
         * This function overrides the leftmost coordinates as it passes down
         * the node tree.
         *
         * @param parentNode Parent node to search down from
         * @param parentX Offset in the horisontal axis to use for the children
         * @param parentY Offset in the vertical axis to use for the children
         */

        static void CreateNodes(XmlNode parentNode, float parentX, float parentY)
        {
            // Randomisation runs first because it rewrites the pid and owner attributes that the
            // creators below read from this node's children.
            XmlElement parentElement = parentNode as XmlElement;
            if (parentElement != null && parentElement.HasAttribute("randomSpawn") &&
                parentElement.GetAttribute("randomSpawn") == "1")
            {
                RandomizeSpawnPositions(parentNode);
            }

            // Each creator handles only direct children of this node with its own element name.
            // Harbor and deposit creators recurse into their own element, so their children are
            // offset by the island's position.
            CreateImages(parentNode, parentX, parentY);
            CreateBatEyes(parentNode, parentX, parentY);
            CreateAnimations(parentNode, parentX, parentY);
            CreateParticles(parentNode, parentX, parentY);
            CreateBirds(parentNode, parentX, parentY);
            CreateGoldEagle(parentNode, parentX, parentY);
            CreateSolids(parentNode, parentX, parentY);
            CreateSpawns(parentNode, parentX, parentY);
            CreateHarbors(parentNode, parentX, parentY);
            CreateTreasures(parentNode, parentX, parentY);
            CreateCannons(parentNode, parentX, parentY);
            CreateEffects(parentNode, parentX, parentY);

            // Loop all child nodes to keep recursion going
            XmlNodeList nodeList = parentNode.SelectNodes("node");
            // Only elements named node continue the recursion; every other child is handled by one
            // of the creators above or ignored.
            foreach (XmlElement node in nodeList)
            {
                // All coordinates are node content local
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                // Offsets add up along the path. A node at 100,50 holding a node at 10,5 places
                // that inner node's image with x=3 and y=0 at 113,55. Every node element therefore
                // needs x and y attributes.
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                CreateNodes(node, x, y);
            }
        }
        /// <summary>
        /// Only direct children of the marked node are affected. A list 1..n is built, where n is
        /// the number of spawn children.
        /// </summary>
        static void RandomizeSpawnPositions(XmlNode parentNode)
        {
            XmlNodeList spawns = parentNode.SelectNodes("spawn");
            int numSpawns = spawns.Count;

            List<int> randomSpawnInices = new List<int>(4);
            for(int i = 1; i <= numSpawns; ++i)
            {
                randomSpawnInices.Add(i);
            }

            Random r = new Random();
            for(int i = 0; i < numSpawns; ++i)
            {
                // This is a Fisher-Yates shuffle. Next(numSpawns - i) yields 0 to numSpawns-i-1,
                // so n stays between i and the last index.
                int n = i + r.Next(numSpawns - i);
                int tmp = randomSpawnInices[n];
                randomSpawnInices[n] = randomSpawnInices[i];
                randomSpawnInices[i] = tmp;
            }

            // The flag, spawn, harbor and cannon passes use the same permutation, so one player's
            // items move together. With three spawns shuffled to [2,3,1], pid 1 becomes 2, 2
            // becomes 3 and 3 becomes 1. A pid above the spawn count throws
            // ArgumentOutOfRangeException.
            XmlNodeList flags = parentNode.SelectNodes("flag");
            foreach(XmlElement i in flags)
            {
                if(i.HasAttribute("pid"))
                {
                    int pid = ParseInt(i.GetAttribute("pid"));
                    string str = randomSpawnInices[pid - 1].ToString();
                    i.SetAttribute("pid", str);
                }
            }

            foreach(XmlElement i in spawns)
            {
                if(i.HasAttribute("pid"))
                {
                    int pid = ParseInt(i.GetAttribute("pid"));
                    string str = randomSpawnInices[pid - 1].ToString();
                    i.SetAttribute("pid", str);
                }
            }

            XmlNodeList harbors = parentNode.SelectNodes("harbor");
            foreach (XmlElement i in harbors)
            {
                if (i.HasAttribute("pid"))
                {
                    int pid = ParseInt(i.GetAttribute("pid"));
                    string str = randomSpawnInices[pid - 1].ToString();
                    i.SetAttribute("pid", str);
                }
            }

            // Cannons with an owner outside 1 to 4 keep their value and stay unowned; an owner
            // inside that range but above the spawn count still throws.
            foreach (XmlElement i in parentNode.SelectNodes("cannon"))
            {
                if (i.HasAttribute("owner"))
                {
                    int pid = ParseInt(i.GetAttribute("owner"));
                    if (pid <= 4 && pid >= 1)
                    {
                        String str = randomSpawnInices[pid - 1].ToString();
                        i.SetAttribute("owner", str);
                    }
                }
            }
        }

        /// <summary>
        /// Every image child needs x, y, layer and src; its position is relative to the enclosing
        /// node's offset.
        /// </summary>
        static void CreateImages(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList imageList = parentNode.SelectNodes("image");
            foreach (XmlElement node in imageList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int layer = ParseInt(node.GetAttribute("layer"));
                String src = node.GetAttribute("src");

                ImageObject image = new ImageObject(src, new Vector2(x, y));
                image.DrawOrder = layer;
                PiratefishGame.CurrentState.AddObject(image);
            }
        }

        /// <summary>
        /// Named animations are registered in s_named so that deposits can link to them after the
        /// walk.
        /// </summary>
        static void CreateAnimations(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList animList = parentNode.SelectNodes("animation");
            foreach (XmlElement node in animList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int layer = ParseInt(node.GetAttribute("layer"));
                String src = node.GetAttribute("src");
                String name = node.GetAttribute("name");
                bool playing = false;
                // A missing playing attribute leaves the animation paused; any nonzero integer
                // makes it play, and a non-integer value throws FormatException.
                if (node.HasAttribute("playing"))
                {
                    if (int.Parse(node.GetAttribute("playing"), FileParsing.Culture) == 0)
                    {
                        playing = false;
                    }
                    else
                    {
                        playing = true;
                    }
                }

                Animation anim = AnimationFactory.GetInstance().GetAnimation(src);
                AnimatedObject sampler = new AnimatedObject(anim, new Vector2(x, y), name);
                sampler.DrawOrder = layer;
                PiratefishGame.CurrentState.AddObject(sampler);
                // Pausing is applied to the Animation returned by the factory after the object is
                // built from it.
                anim.Paused = !playing;
                // An empty or missing name is not registered, so such animations can never be link
                // targets; a repeated name replaces the earlier entry.
                if (name != string.Empty)
                {
                    sampler.Name = name;
                    s_named[sampler.Name] = sampler;
                }
            }
        }

        /// <summary>
        /// Each bateyes child becomes a BlinkenLights object built from its src, position and
        /// layer.
        /// </summary>
        static void CreateBatEyes(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList lightsList = parentNode.SelectNodes("bateyes");
            foreach (XmlElement node in lightsList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int layer = ParseInt(node.GetAttribute("layer"));
                String src = node.GetAttribute("src");

                BlinkenLights lights = new BlinkenLights(src, new Vector2(x, y));
                lights.DrawOrder = layer;
                PiratefishGame.CurrentState.AddObject(lights);
            }
        }

        /// <summary>
        /// Each particle child asks the factory for a new system by its src name, then places and
        /// layers it.
        /// </summary>
        static void CreateParticles(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList particleList = parentNode.SelectNodes("particle");
            foreach (XmlElement node in particleList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int layer = ParseInt(node.GetAttribute("layer"));
                String src = node.GetAttribute("src");

                ParticleSystem particles = ParticleFactory.Instance().CreateParticleSystem(src);
                particles.Position = new Vector2(x, y);
                particles.DrawOrder = layer;
                PiratefishGame.CurrentState.AddObject(particles);
            }
        }

        /// <summary>
        /// Flags run after RandomizeSpawnPositions, so a pid here is already the shuffled player
        /// id.
        /// </summary>
        static void CreateEffects(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList flagList = parentNode.SelectNodes("flag");
            foreach (XmlElement node in flagList)
            {
                String src;
                // A pid chooses that player's country flag texture, and src is read only when pid
                // is absent. A pid outside the range of PlayerCountries throws.
                if(node.HasAttribute("pid"))
                {
                    int pid = ParseInt(node.GetAttribute("pid"));
                    src = "Textures\\Flags\\" + GameSettings.PlayerCountries[pid - 1];
                }
                else
                {
                    src = node.GetAttribute("src");
                }
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int layer = ParseInt(node.GetAttribute("layer"));

                // The pole is pinned by its image origin at (5, 88), so the given position is the
                // pole's foot.
                ImageObject pole = new ImageObject(
                    "Textures\\Flags\\Flagpole",
                    new Vector2(x, y),
                    new Vector2(5.0f, 88.0f));
                pole.DrawOrder = layer;
                PiratefishGame.CurrentState.AddObject(pole);

                float fx = x;
                // The cloth is attached 88 pixels above the foot, which matches the origin height
                // of the pole.
                float fy = y - 88.0f;
                Texture2D flagTex = GameSettings.ContentManager.Load<Texture2D>(src);
                Flag flag = new Flag(
                    new Vector2(fx, fy),
                    8, // Subdivide horisonatally into 8 faces on a pole with the height of 89px
                    8, // Subdivide vertically into 8 faces as well for some weight/drag effect
                    Flag.SolidEdge.Left,
                    flagTex);
                // One layer above the pole keeps the cloth drawn over it.
                flag.DrawOrder = layer + 1;
                flag.ReverseTime = true;
                PiratefishGame.CurrentState.AddObject(flag);
            }
        }


        /// <summary>
        /// A birds element may contain eagles and a tree of bird elements. The birds element's own
        /// x and y are not added, so its children use the enclosing node's offset.
        /// </summary>
        static void CreateBirds(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList birdsList = parentNode.SelectNodes("birds");
            foreach (XmlNode node in birdsList)
            {
                CreateGoldEagle(node, parentX, parentY);
                CreateBirdPattern(node, parentX, parentY, null);
            }
        }

        /// <summary>
        /// Nested bird elements become followers of the enclosing bird, positioned relative to its
        /// absolute position. Top-level birds get a null leader.
        /// </summary>
        static void CreateBirdPattern(XmlNode parentNode, float parentX, float parentY, Bird parentBird)
        {
            XmlNodeList birdsList = parentNode.SelectNodes("bird");
            foreach (XmlElement node in birdsList)
            {
                String type = node.GetAttribute("type");
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                float maxSpeed = ParseFloat(node.GetAttribute("maxSpeed"));
                float radius = ParseFloat(node.GetAttribute("radius"));
                float angleSpeed = ParseFloat(node.GetAttribute("angleSpeed"));
                int layer = ParseInt(node.GetAttribute("layer"));

                // An unrecognised type returns null, but its nested birds are still created at
                // offsets from its position, with a null leader.
                Bird child = CreateOneBird(type, x, y, maxSpeed, radius, angleSpeed, layer, parentBird);
                CreateBirdPattern(node, x, y, child);
            }
        }

        /// <summary>
        /// Only "seagull" and "bat" create a bird, and both use the Seagull class. Any other type
        /// creates nothing and returns null.
        /// </summary>
        static Bird CreateOneBird(string type, float x, float y, float maxSpeed, float radius, float angleSpeed, int layer, Bird parent)
        {
            Bird result = null;
            if (type == "seagull")
            {
                Seagull bird = new Seagull(
                        new Vector2(x, y),
                        maxSpeed,
                        radius,
                        angleSpeed,
                        new Animation(s_seagullFlapAnimation),
                        new Animation(s_seagullIdleAnimation),
                        s_seagullMinFlapDelay,
                        s_seagullMaxFlapDelay);
                bird.DrawOrder = layer;
                bird.SetPackLeader(parent);
                PiratefishGame.CurrentState.AddObject(bird);
                result = bird;
            }
            else if (type == "bat")
            {
                // Bats reuse the flap animation for idle and use fixed delays of 5000 and 5001
                // instead of values from birds.xml.
                Seagull bird = new Seagull(
                        new Vector2(x, y),
                        maxSpeed,
                        radius,
                        angleSpeed,
                        new Animation(s_batFlapAnimation),
                        new Animation(s_batFlapAnimation),
                        5000.0f,
                        5001.0f);
                bird.DrawOrder = layer;
                bird.SetPackLeader(parent);
                PiratefishGame.CurrentState.AddObject(bird);
                result = bird;
            }

            return result;
        }

        // Gold eagle waypoints
        static void CreateGoldEagle(XmlNode parentNode, float parentX, float parentY)
        {
            // Eagles appear both as direct children of layout nodes and inside birds elements.
            // Each becomes a standalone LeaderBird that is not passed as the leader of any pattern
            // bird here.
            XmlNodeList eagleList = parentNode.SelectNodes("eagle");
            foreach (XmlElement node in eagleList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                float maxSpeed = ParseFloat(node.GetAttribute("maxSpeed"));
                float radius = ParseFloat(node.GetAttribute("radius"));
                float angleSpeed = ParseFloat(node.GetAttribute("angleSpeed"));
                int layer = ParseInt(node.GetAttribute("layer"));

                LeaderBird bird = new LeaderBird(
                    new Vector2(x,y),
                    maxSpeed,
                    radius,
                    angleSpeed,
                    new Animation(s_leaderFlapAnimation),
                    new Animation(s_leaderIdleAnimation),
                    s_leaderMinFlapDelay,
                    s_leaderMaxFlapDelay);
                bird.DrawOrder = layer;
                PiratefishGame.CurrentState.AddObject(bird);
            }
        }

        // Collidable boundaries and obstacles, usually solid
        static void CreateSolids(XmlNode parentNode, float parentX, float parentY)
        {
            // A solid element's own attributes are ignored, and its circles are placed relative to
            // the enclosing node's offset.
            XmlNodeList solidList = parentNode.SelectNodes("solid");
            foreach (XmlElement node in solidList)
            {
                XmlNodeList circleList = node.SelectNodes("circle");
                foreach (XmlElement circleNode in circleList)
                {
                    float x = ParseFloat(circleNode.GetAttribute("x")) + parentX;
                    float y = ParseFloat(circleNode.GetAttribute("y")) + parentY;
                    float radius = ParseFloat(circleNode.GetAttribute("radius"));
                    CollisionObject col = new CollisionObject(new Vector2(x, y), radius, CollisionObject.CollisionGroup.SOLID);
                    // No trigger is attached, so these circles only block movement.
                    GameSettings.QuadTree.AddObject(col, null);
                }
            }
        }

        /// <summary>
        /// Each spawn needs x, y, angle and pid.
        /// </summary>
        static void CreateSpawns(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList spawnList = parentNode.SelectNodes("spawn");
            foreach (XmlElement node in spawnList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                float angle = ParseFloat(node.GetAttribute("angle"));
                int playerID = ParseInt(node.GetAttribute("pid"));

                // The check uses pid minus one as an index, so a pid outside 1 to 4 throws
                // IndexOutOfRangeException before the duplicate check can run.
                if(s_spawnPointsActive[playerID - 1])
                {
                    throw new Exception("Can't have more than one spawn point per player.");
                }

                Vector2 position = new Vector2(x, y);
                // The angle is in radians and becomes a unit facing vector. An angle of 0 faces
                // (1, 0), and pi/2 faces roughly (0, 1).
                float fx = (float)Math.Cos(angle);
                float fy = (float)Math.Sin(angle);
                Vector2 facing = new Vector2(fx, fy);
                s_spawnPointsActive[playerID - 1] = true;
                // A null ship in this slot makes the PlayerID read throw. The registered id comes
                // from the ship object, not from pid directly.
                Level.AddSpawn(s_ships[playerID - 1].PlayerID, position, facing);
            }
        }

        /// <summary>
        /// Each harbor is validated for a pid from 1 to 4, a free slot and an existing ship, in
        /// that order.
        /// </summary>
        static void CreateHarbors(XmlNode parentNode, float parentX, float parentY)
        {
            // Defines one or several harbor islands for each one of the four fleets
            XmlNodeList harborList = parentNode.SelectNodes("harbor");
            foreach (XmlElement node in harborList)
            {
                int playerID = ParseInt(node.GetAttribute("pid"));
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;

                if (playerID <= 0 || playerID > 4)
                {
                    throw new Exception("Invalid player ID");
                }

                if (s_harbors[playerID - 1] != null)
                {
                    throw new Exception("Can't have two harbors belong to the same player (" + playerID + ")");
                }

                if(s_ships[playerID - 1] == null)
                {
                    // The message reports the zero-based slot, one less than the pid written in
                    // the XML.
                    String err = "Player slot " + (playerID-1) + " is not initialized but trying to be used";
                    throw new Exception(err);
                }

                HarborIsland harbor = new HarborIsland(s_ships[playerID - 1]);
                s_harbors[playerID - 1] = harbor;
                
                // Treasure deposit data
                XmlElement treasureNode = node.SelectSingleNode("treasure") as XmlElement;
                // The treasure child is optional; when present, its value and capacity attributes
                // are both required.
                if(treasureNode != null)
                {
                    harbor.Treasure.Value = ParseInt(treasureNode.GetAttribute("value"));
                    harbor.Treasure.Capacity = ParseInt(treasureNode.GetAttribute("capacity"));
                }

                // Trigger areas of the harbor
                XmlElement triggerNode = node.SelectSingleNode("trigger") as XmlElement;
                // A trigger with at least one cargo circle is required. Cargo circles are
                // positioned relative to the harbor's absolute x and y, not the enclosing node.
                if(triggerNode != null)
                {
                    XmlNodeList cargoList = triggerNode.SelectNodes("cargo");
                    if(cargoList.Count == 0)
                    {
                        throw new Exception("At least one <cargo> node must be pressent in the <trigger> node");
                    }
                    foreach(XmlElement triggerCargo in cargoList)
                    {
                        float cargoX = ParseFloat(triggerCargo.GetAttribute("x")) + x;
                        float cargoY = ParseFloat(triggerCargo.GetAttribute("y")) + y;
                        float radius = ParseFloat(triggerCargo.GetAttribute("radius"));
                        CollisionObject triggerColl = new CollisionObject(new Vector2(cargoX, cargoY), radius, CollisionObject.CollisionGroup.TRIGGER);
                        // Each circle goes both to the global trigger list and to the harbor's own
                        // Area list; CreateLevel reads Area later to place buoys.
                        s_treasureHarborCollidables.Add(new CollisionData(triggerColl, harbor));
                        harbor.Area.Add(triggerColl);
                    }
                }
                else
                {
                    throw new Exception("A <trigger> node must exist in a <harbor> node");
                }

                // The harbor is registered only after it passes every check above, so a failed
                // harbor never enters PlayerHarbors.
                GameSettings.PlayerHarbors[playerID - 1] = harbor;
                // Recursion uses the harbor's absolute position as the offset, so children of a
                // harbor, including nested node elements, are local to it.
                CreateNodes(node, x, y);

            }
        }

        /// <summary>
        /// Each deposit becomes a TreasureIsland whose cargo triggers are collected for
        /// CreateLevel.
        /// </summary>
        static void CreateTreasures(XmlNode parentNode, float parentX, float parentY)
        {
            XmlNodeList depositList = parentNode.SelectNodes("deposit");
            foreach (XmlElement node in depositList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int value = ParseInt(node.GetAttribute("value"));

                // Convert value to actual value
                bool infiniteCapacity = (ParseInt(node.GetAttribute("capacity")) > 0);
                // A capacity above zero scales value by game length in minutes. With GameTime at
                // 300 seconds and value 20, that is 300/60*20 = 100. The capacity number itself is
                // only tested, never stored.
                if(infiniteCapacity)
                {
                    value = (int)(GameSettings.GameTime.TotalSeconds / 60.0 * value);
                }

                // The XPath "@link" returns the attribute node, so an absent link gives null and
                // the deposit is simply not linkable.
                XmlNode linkAttrib = node.SelectSingleNode("@link");
                TreasureIsland treasureIsland = new TreasureIsland(value);
                if(linkAttrib != null)
                {
                    treasureIsland.Link = linkAttrib.Value;
                    s_links[treasureIsland.Link] = treasureIsland;
                }

                // Add collision triggers in a list with this island as strategy
                XmlElement triggerNode = node.SelectSingleNode("trigger") as XmlElement;
                // As with harbors, a trigger with at least one cargo circle is required, and cargo
                // positions are relative to the deposit.
                if (triggerNode != null)
                {
                    XmlNodeList cargoList = triggerNode.SelectNodes("cargo");
                    if (cargoList.Count == 0)
                    {
                        throw new Exception("At least one <cargo> node must be present in the <trigger> node");
                    }
                    foreach (XmlElement triggerCargo in cargoList)
                    {
                        float cargoX = ParseFloat(triggerCargo.GetAttribute("x")) + x;
                        float cargoY = ParseFloat(triggerCargo.GetAttribute("y")) + y;
                        float radius = ParseFloat(triggerCargo.GetAttribute("radius"));
                        CollisionObject triggerColl = new CollisionObject(new Vector2(cargoX, cargoY), radius, CollisionObject.CollisionGroup.TRIGGER);
                        s_treasureHarborCollidables.Add(new CollisionData(triggerColl, treasureIsland));
                        s_treasureIslandAreas.Add(triggerColl);
                    }
                }
                else
                {
                    throw new Exception("A <trigger> node must exist in a <deposit> node");
                }

                // The deposit's children are created with its absolute position as their offset.
                CreateNodes(node, x, y);
            }
        }

        static void CreateCannons(XmlNode parentNode, float parentX, float parentY)
        {
            // Return all direct child nodes with this name
            XmlNodeList cannonList = parentNode.SelectNodes("cannon");
            // Each cannon needs x, y, layer, facing, type and owner. A missing owner throws, while
            // a missing tracking attribute is allowed.
            foreach (XmlElement node in cannonList)
            {
                float x = ParseFloat(node.GetAttribute("x")) + parentX;
                float y = ParseFloat(node.GetAttribute("y")) + parentY;
                int layer = ParseInt(node.GetAttribute("layer"));
                float facing = ParseFloat(node.GetAttribute("facing"));
                String archetype = node.GetAttribute("type");
                int owner = ParseInt(node.GetAttribute("owner"));
                String tracking = node.GetAttribute("tracking");

                Ship ownerShip;
                // Only owners 1 to 4 get a ship; any other number makes the cannon unowned, and a
                // null ship in that slot also yields an unowned cannon.
                if (owner >= 1 && owner <= 4)
                {
                    ownerShip = s_ships[owner - 1];
                }
                else
                {
                    ownerShip = null;
                }
                // Facing is wrapped into 0 to 2pi radians. For example, -pi/2 becomes 3pi/2, and 7
                // becomes about 0.717. A value of exactly 2pi is left as it is.
                while(facing < 0.0f)
                {
                    facing += MathHelper.TwoPi;
                }
                while(facing > MathHelper.TwoPi)
                {
                    facing -= MathHelper.TwoPi;
                }

                DefenceCannon cannonPrototype = s_cannonPrototypes[archetype];
                // The tower image is cloned so the name change below does not alter the shared
                // prototype's image.
                ImageObject cannonImage = cannonPrototype.CannonImage.Clone();
                String cannonImageName = cannonImage.ImageName;
                // Owned cannons use a per-player texture variant. An owner whose ship has
                // GamePadID 0 gets the suffix "_p1". The ship comes from GameSettings.Ships, not
                // from s_ships.
                if (owner >= 1 && owner <= 4)
                {
                    cannonImageName = cannonImageName + "_p" + (GameSettings.Ships[owner - 1].GamePadID + 1);
                }
                cannonImage.ImageName = cannonImageName;
                DefenceCannon cannon = new DefenceCannon(
                    cannonPrototype,
                    new Vector2(x, y),
                    facing,
                    ownerShip,
                    cannonImage);
                cannon.DrawOrder = layer;

                Tracker tracker = null;
                // "LEADER" selects LeaderTracker, and every other value, including a missing
                // attribute, falls back to ClosestTracker.
                switch(tracking)
                {
                    case "CLOSEST":
                        tracker = new ClosestTracker();
                        break;
                    case "LEADER":
                        tracker = new LeaderTracker();
                        break;
                    default:
                        tracker = new ClosestTracker();
                        break;
                }
                // The tracker is bound to its cannon and added to the game state as a separate
                // object next to it.
                tracker.SetCannon(cannon);

                PiratefishGame.CurrentState.AddObject(cannon);
                PiratefishGame.CurrentState.AddObject(tracker);

            }
        }

        // Helpers
        static float ParseFloat(String str)
        {
            // Every numeric attribute passes through these helpers with FileParsing.Culture. A
            // missing attribute arrives as an empty string and throws FormatException, which is
            // why optional attributes are checked with HasAttribute first.
            return float.Parse(str, FileParsing.Culture);
        }

        static int ParseInt(String str)
        {
            return int.Parse(str, FileParsing.Culture);
        }
    }
}
