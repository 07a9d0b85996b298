/*
 * Base class for anything a State updates and draws. It carries a draw order plus enabled and
 * visible flags that State reads, along with a name, a link string and a linked object. It also
 * has empty virtual hooks for initialising, loading, unloading, updating and drawing. State sorts
 * its lists with Compare, so lower DrawOrder values are drawn first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;



namespace Piratfisk
{
    public abstract class GameObject
    {
        protected int m_drawOrder;
        protected bool m_enabled;
        protected bool m_visible;        
        
        private string m_name;
        private string m_link;
        private GameObject m_linkedObject;
        
        
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        public string Link
        {
            get
            {
                return m_link;
            }
            set
            {
                m_link = value;
            }
        }
        public virtual GameObject LinkedObject
        {
            get
            {
                return m_linkedObject;
            }
            set
            {
                m_linkedObject = value;
            }
        }
        /// <summary>
        /// Orders objects by ascending DrawOrder. Equal values compare as 0, and List.Sort may then
        /// swap them.
        /// </summary>
        public static int Compare(GameObject obj1, GameObject obj2)
        {
            if (obj1.DrawOrder < obj2.DrawOrder)
                return -1;
            else if (obj1.DrawOrder > obj2.DrawOrder)
                return 1;
            else
                return 0;
        }

        public int DrawOrder
        {
            get
            {
                return m_drawOrder;
            }
            set
            {
                m_drawOrder = value;
            }
        }
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }
        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                m_visible = value;
            }
        }
        
        /// <summary>
        /// New objects default to draw order 1, enabled and visible.
        /// </summary>
        public GameObject()
        {
            DrawOrder = 1;
            Enabled = true;
            Visible = true;
        }
        /// <summary>
        /// Copies only the three flags; the name, link and linked object start as null.
        /// </summary>
        public GameObject(GameObject sourceObject)
        {
            m_drawOrder = sourceObject.m_drawOrder;
            m_enabled = sourceObject.m_enabled;
            m_visible = sourceObject.m_visible;
        }

        /// <summary>
        /// State calls Initialize and then LoadContent when a queued object joins its list, and
        /// calls Initialize again on every OnPush.
        /// </summary>
        public virtual void Initialize()
        {
            
        }
        public virtual void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            
        }
        public virtual void UnloadContent(ContentManager contentManager)
        {

        }
        public virtual void Update(float deltaTime)
        {

        }
        public virtual void Draw(ref SpriteBatch spriteBatch)
        {

        }
    }
}
