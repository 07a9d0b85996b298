using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Piratfisk
{
  /// <summary>
  /// Shows an Ingame 2D-Image
  /// </summary>
  class ImageObject : GameObject
  {
    // The 2D-Image which will be drawn
    // On nul if no image is set
    private Texture2D m_image;

    // Filename of the image
    // Null if no file is specified
    private String m_imageName;

    // Position of the Image
    private Vector2 m_pos;

    // Origin of the image
    private Vector2 m_origin;

    public Vector2 Position
    {
      get { return m_pos; }
      set { m_pos = value; }
    }

    public Vector2 Origin
    {
      get { return m_origin; }
      set { m_origin = value; }
    }

    /// <summary>
    /// Throws NullReferenceException until a texture is set or loaded, for example before
    /// LoadContent when built from a file name.
    /// </summary>
    public int Width
    {
      get { return m_image.Width; }
    }

    public int Height
    {
      get { return m_image.Height; }
    }

    public Texture2D Image
    {
      get { return m_image; }
      set { m_image = value; }
    }

    public String ImageName
    {
      get { return m_imageName; }
      set { m_imageName = value; }
    }

    /// <summary>
    /// Initialize an object using an image from the content pipeline
    /// </summary>
    /// <param name="image">Image which will be drawn</param>
    /// <param name="pos">Position of the image</param>
    public ImageObject(Texture2D image, Vector2 pos)
        : this(image, pos, Vector2.Zero)
    {
    }

    public ImageObject(Texture2D image, Vector2 pos, Vector2 origin)
    {
      m_image = image;
      m_pos = pos;
      m_origin = origin;
    }

    /// <summary>
    /// Initialize an object using an image which will be loaded from the file system
    /// </summary>
    /// <param name="imageName">Name of the file</param>
    /// <param name="pos">Position on which the image will be drawn</param>
    public ImageObject(String imageName, Vector2 pos)
        : this(imageName, pos, Vector2.Zero)
    {
    }

    public ImageObject(String imageName, Vector2 pos, Vector2 origin)
    {
      m_imageName = imageName;
      m_pos = pos;
      m_origin = origin;
    }

    /// <summary>
    /// A clone shares the same Texture2D. A clone built from a name loads its texture through
    /// LoadContent.
    /// </summary>
    public ImageObject Clone()
    {
      ImageObject result;
      if (m_image != null)
      {
        result = new ImageObject(m_image, m_pos, m_origin);
      }
      else
      {
        result = new ImageObject(m_imageName, m_pos, m_origin);
      }
      return result;
    }

    /// <summary>
    /// If the image isn't loaded, it will be loaded from the contentpipeline
    /// </summary>
    /// <param name="graphicsDevice"></param>
    /// <param name="contentManager"></param>
    public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
    {
      // A texture passed in directly takes precedence, and a named image is loaded only once.
      if (m_imageName != null && m_image == null)
      {
        m_image = contentManager.Load<Texture2D>(m_imageName);
      }
      base.LoadContent(graphicsDevice, contentManager);
    }

    /// <summary>
    /// Draws the image
    /// </summary>
    /// <param name="spriteBatch">Used spritebatch</param>
    public override void Draw(ref SpriteBatch spriteBatch)
    {
      base.Draw(ref spriteBatch);
      // The origin is subtracted so it lands on m_pos. For example, pos (100,50) and origin
      // (16,16) put the top-left corner at (84,34).
      spriteBatch.Draw(m_image, m_pos-m_origin, Color.White);
    }

    public void Draw(ref SpriteBatch spriteBatch, float angle, float scale)
    {
      base.Draw(ref spriteBatch);
      // Here the origin is also the pivot for rotation and scale. With angle 0 and scale 1 this
      // matches the other Draw.
      spriteBatch.Draw(m_image, m_pos, null, Color.White, angle, m_origin, scale, SpriteEffects.None, 0f);
    }
  }
}
