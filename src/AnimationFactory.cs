/*
 * Loads every animation described in animations.xml once, keeps them by name, and hands out new
 * Animation objects built from those stored templates. Initialize must run before GetInstance is
 * used, because GetInstance returns null until then. Initialize creates the single shared factory
 * and parses the file in InternalInitialize. Callers such as the HUD then ask GetAnimation for a
 * name.
 */
using System.Collections;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Piratfisk
{
    class AnimationFactory
    {
        Game mGame;
        private static AnimationFactory mInstance;

        public static AnimationFactory GetInstance()
        {
            return mInstance;
        }

        Hashtable mAnimations = new Hashtable();

        public AnimationFactory(Game pGame)
        {
            mGame = pGame;
        }

        public static void Initialize(Game pGame)
        {
            mInstance = new AnimationFactory(pGame);
            mInstance.InternalInitialize();
        }

        void InternalInitialize()
        {
            XmlDocument lAnimationPack = new XmlDocument();
            lAnimationPack.Load("animations.xml");
            // The cast expects the document's first child node to be the element that holds the
            // entries; GetElementsByTagName then finds animation elements at any depth below it.
            XmlElement lAnimationRoot = (XmlElement)lAnimationPack.FirstChild;
            XmlNodeList lAnimationNodes = lAnimationRoot.GetElementsByTagName("animation");
            foreach (XmlNode lAnimationNode in lAnimationNodes)
            {
                //Handle the animation creation.
                XmlElement lAnimationElement = (XmlElement)lAnimationNode;

                uint frames = 1;
                float framesPerSecond = 25;
                string textureName;

                // Each entry needs frames, fps, image, name, width and height attributes. The
                // defaults above are always overwritten, and a missing or malformed number makes
                // the parse throw.
                frames = uint.Parse(lAnimationElement.GetAttribute("frames"));
                framesPerSecond = float.Parse(lAnimationElement.GetAttribute("fps"), FileParsing.Culture);
                textureName = lAnimationElement.GetAttribute("image");
                string animationName = lAnimationElement.GetAttribute("name");
                int width = int.Parse(lAnimationElement.GetAttribute("width"), FileParsing.Culture);
                int height = int.Parse(lAnimationElement.GetAttribute("height"), FileParsing.Culture);

                Animation newAnimation = new Animation(width, height, frames, framesPerSecond, mGame.Content.Load<Texture2D>("Textures\\" + textureName));
                // Hashtable.Add throws on a key already present, so two entries with the same name
                // stop the loading.
                mAnimations.Add(animationName, newAnimation);
            }
        }

        public Animation GetAnimation(string pName)
        {
            // An unknown name yields null from the Hashtable, and that null is passed to the
            // Animation constructor.
            return new Animation((Animation)mAnimations[pName]);
        }
    }
}
