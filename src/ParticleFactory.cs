/*
 * Lazily created singleton that reads particles.xml into named prototypes and hands out copies of
 * particle systems. Initialize must run first and loads in a fixed order. First come sprites, with
 * one texture per file shared among them; then emitters, each referring to a sprite by name; then
 * systems, each holding clones of emitters at given offsets. Each stage looks up names from the
 * one before, so this order matters. CreateParticleSystem copies a stored system by name, so
 * callers never hold the prototype itself. A missing node, an unknown name, a bad emitter type or
 * a duplicate name throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Piratfisk
{
    class ParticleFactory
    {
        #region member variables

        // load a texture once and assign it to all the sprites in a hash table

        private Hashtable m_fileToTexture = new Hashtable();

        // load all sprites and assign them to all the emitters in a hash table

        private Hashtable m_sprites = new Hashtable();

        // load all emitters and assign them to all the systems in a hash table

        private Hashtable m_emitterPrototypes = new Hashtable();

        // parse all systems

        private Hashtable m_systemPrototypes = new Hashtable();

        #endregion

        #region singleton
        // singleton
        private static ParticleFactory s_instance = null;

        // private constructor
        private ParticleFactory() { }

        // singleton get
        public static ParticleFactory Instance()
        {
            // The instance is created on the first call and returned on every later one, so
            // prototypes loaded through one caller are visible to all.
            if (s_instance == null)
            {
                s_instance = new ParticleFactory();
            }
            return s_instance;
        }
        #endregion

        #region methods

        public void Initialize(ContentManager contentManager, GraphicsDevice graphicsDevice)
        {
            // load / initialize the particle system from an xml file

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched while
            // loading.
            doc.XmlResolver = null;
            // A relative path, resolved against the process's current directory.
            doc.Load("particles.xml");

            XmlNodeList particlesList = doc.GetElementsByTagName("Particles");
            // GetElementsByTagName searches the whole document and only the first <Particles>
            // element is used; the indexer returns null when there is none.
            if (particlesList[0] == null)
            {
                throw new Exception("Can't find the root node <Particles> in particles.xml");
            }
            // load the sprites from the corresponding node

            XmlNode spritesNode = particlesList[0].SelectSingleNode("Sprites");
            if (spritesNode == null)
            {
                throw new Exception("Can't find the <Sprites> node in particles.xml");
            }
            // Must come before LoadEmitters, which looks sprites up by name.
            LoadSprites(spritesNode, contentManager);


            // load	the emitters from the corresponding node

            XmlNode emittersNode = particlesList[0].SelectSingleNode("Emitters");
            if (emittersNode == null)
            {
                throw new Exception("Can't find the <Emitters> node in particles.xml");
            }
            LoadEmitters(emittersNode, graphicsDevice);

            // load	the systems from the corresponding node

            XmlNode systemsNode = particlesList[0].SelectSingleNode("Systems");
            if (systemsNode == null)
            {
                throw new Exception("Can't find the <Systems> node in particles.xml");
            }
            LoadSystems(systemsNode);

        }

        public void LoadSprites(XmlNode spritesNode, ContentManager contentManager)
        {
            string name = "";
            string file = "";
            Rectangle location = new Rectangle();
            List<string> fileNames = new List<string>();

            XmlNodeList spriteList = spritesNode.SelectNodes("Sprite");
            foreach (XmlNode childNode in spriteList)
            {
                // parse the particle attributes

                EmitterParser.ParseSprite((XmlElement)childNode, ref name, ref file, ref location);

                if (name.Length == 0)
                {
                    throw new Exception("The name of a sprite can't be empty");
                }

                // Each file is loaded once, and every sprite cut from it shares the same Texture2D
                // with its own source rectangle.
                if (!fileNames.Contains(file))
                {
                    // load the texture for the sprite

                    fileNames.Add(file);
                    m_fileToTexture.Add(file, contentManager.Load<Texture2D>(file));	// NOTE: Do it one time!
                }

                // create a corresponding particle sprite object

                ParticleSprite sprite = new ParticleSprite((Texture2D)m_fileToTexture[file], location);

                // add it to the hash table
                try
                {
                    m_sprites.Add(name, sprite);
                }
                catch (ArgumentException e)
                {
                    // Hashtable.Add throws ArgumentException on a duplicate key, which is rethrown
                    // here with the sprite's name.
                    throw new Exception("A sprite named '" + name + "' is defined twice!\n" + e.Message);
                }
            }
        }

        public void LoadEmitters(XmlNode emittersNode, GraphicsDevice graphicsDevice)
        {
            string name = "";
            string spriteName = "";
            string type = "";
            int maxParticles = 0;
            float emissionRate = 1.0f;
            int relativePositions = 0;
            int continuous = 1;

            XmlNodeList emitterList = emittersNode.SelectNodes("Emitter");
            foreach (XmlElement childNode in emitterList)
            {
                name = childNode.GetAttribute("name");
                spriteName = childNode.GetAttribute("sprite");
                type = childNode.GetAttribute("type");
                maxParticles = int.Parse(childNode.GetAttribute("maxParticles"), FileParsing.Culture);
                emissionRate = float.Parse(childNode.GetAttribute("emissionRate"), FileParsing.Culture);
                // relativePositions and continuous are integers, and any positive value becomes
                // true at construction below.
                relativePositions = int.Parse(childNode.GetAttribute("relativePositions"), FileParsing.Culture);
                continuous = int.Parse(childNode.GetAttribute("continuous"), FileParsing.Culture);

                // The Hashtable indexer returns null for an unknown key, so the check below
                // catches undefined sprite names.
                ParticleSprite sprite = (ParticleSprite)m_sprites[spriteName];
                if (sprite == null)
                {
                    throw new Exception("The emitter '" + name + "' is using an undefined sprite (" + spriteName + ")!");
                }

                // create the specific type of particle emitter

                ParticleEmitter emitter = null;

                // Only the exact, case-sensitive strings "LINE" and "POINT" are accepted.
                if (type == "LINE")
                {
                    emitter = new LineEmitter(graphicsDevice, childNode, name, sprite, maxParticles, emissionRate, relativePositions > 0, continuous > 0);
                }
                else if (type == "POINT")
                {
                    emitter = new PointEmitter(graphicsDevice, childNode, name, sprite, maxParticles, emissionRate, relativePositions > 0, continuous > 0);
                }
                else
                {
                    throw new Exception("Invalid type in emitter '" + name + "'!");
                }

                // add to a hash table
                try
                {
                    // Kept as a prototype only; systems get clones of it and never use it
                    // directly.
                    m_emitterPrototypes.Add(name, emitter);
                }
                catch (ArgumentException e)
                {
                    throw new Exception("An emitter named '" + name + "' is defined more than once!\n" + e.Message);
                }
            }
        }

        private void LoadSystems(XmlNode systemsNode)
        {
            string name = "";
            int layer = 0;
            string emitterName = "";
            // Vector2 is a struct, so assigning it to each clone's Position copies it, and reusing
            // this variable across emitters is harmless.
            Vector2 position = new Vector2();

            ParticleSystem system = null;

            XmlNodeList systemList = systemsNode.SelectNodes("System");
            foreach (XmlElement childNode in systemList)
            {
                List<ParticleEmitter> emitters = new List<ParticleEmitter>();

                name = childNode.GetAttribute("name");
                layer = int.Parse(childNode.GetAttribute("layer"), FileParsing.Culture);
                // A new system per <System> element; its emitters are cloned with this system as
                // their owner.
                system = new ParticleSystem(layer);

                // search for all emitters in the system

                XmlNodeList emitterList = childNode.SelectNodes("Emitter");
                foreach (XmlElement emitterChildNode in emitterList)
                {
                    emitterName = emitterChildNode.GetAttribute("name");
                    position.X = float.Parse(emitterChildNode.GetAttribute("x"), FileParsing.Culture);
                    position.Y = float.Parse(emitterChildNode.GetAttribute("y"), FileParsing.Culture);

                    ParticleEmitter prototype = (ParticleEmitter)m_emitterPrototypes[emitterName];
                    if (prototype == null)
                    {
                        throw new Exception("The particle system '" + name + "' is using the undefined emitter '" + emitterName + "'!");
                    }

                    // create a clone for this system only

                    ParticleEmitter clone = prototype.Clone(system);
                    // The offset belongs to the clone, so the same emitter can sit at different
                    // offsets in different systems.
                    clone.Position = position;
                    emitters.Add(clone);
                }

                // add the emitters to the system and remember the system prototype
                system.AddEmitters(emitters);
                // A duplicate system name makes Hashtable.Add throw an ArgumentException that is
                // not caught here.
                m_systemPrototypes.Add(name, system);
            }
        }

        /// <summary>
        /// Has no body, so the tables and their textures stay loaded.
        /// </summary>
        public void UnloadAll()
        {
        }

        #endregion

        #region accessing

        public ParticleSystem CreateParticleSystem(string systemName)
        {
            // The as cast yields null for a name that was never loaded, which the check turns into
            // an exception.
            ParticleSystem prototype = m_systemPrototypes[systemName] as ParticleSystem;
            if (prototype == null)
            {
                throw new Exception("Trying to use the undefined particle system '" + systemName + "'!");
            }
            // Each call returns a fresh copy; CannonBall copies the systems it receives once more.
            return new ParticleSystem(prototype); // create a copy of the system
        }

        #endregion
    }
}
