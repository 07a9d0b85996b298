using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace Piratfisk
{
  /// <summary>
  /// Text that rises from its start position while its color blends from start to middle to end.
  /// The values for each name come from a template loaded from floatingText.xml.
  /// </summary>
  class FloatingText : GameObject
  {
    private static SpriteFont m_font = null; // Shared font
    /// <summary>
    /// One template per name. Instances copy their values from it and never share mutable state
    /// with it.
    /// </summary>
    private static Dictionary<String, FloatingText> s_cache = new Dictionary<string, FloatingText>();

    #region Public members
    public FloatingText(String name)
      : base()
    {
      m_name = name;
    }
    #endregion

    /// <summary>
    /// First initalize from cache, if the object is not in the cache, start the
    /// precaching
    /// </summary>
    public override void Initialize()
    {
      if (s_cache.ContainsKey(m_name))
      {
        InitializeFromCache();
        return;
      }
      // On a miss the whole file is loaded again. If the name is still absent, the lookup in
      // InitializeFromCache throws KeyNotFoundException.
      PreCache();
      InitializeFromCache();
    }

    private void InitializeFromCache()
    {
      FloatingText toClone = s_cache[m_name];

      // Only the XML-derived values are copied. Position, elapsed time and current color belong to
      // each instance and are set by Start.
      m_distance = toClone.m_distance;
      m_drawOrder = toClone.m_drawOrder;
      m_endColor = toClone.m_endColor;
      m_lifeTime = toClone.m_lifeTime;
      m_middleColor = toClone.m_middleColor;
      m_middleDelta = toClone.m_middleDelta;
      m_name = toClone.m_name;
      m_percentInMiddle = toClone.m_percentInMiddle;
      m_speed = toClone.m_speed;
      m_startColor = toClone.m_startColor;
      m_text = toClone.m_text;
    }

    /// <summary>
    /// Pre cache all text elements in the xml
    /// </summary>
    internal static void PreCache()
    {
      XmlDocument xmlDoc = new XmlDocument();
      // No external DTDs or entities are fetched while loading.
      xmlDoc.XmlResolver = null;
      xmlDoc.Load("floatingText.xml");

      XmlNodeList elementList = xmlDoc.GetElementsByTagName("FloatingText");
      // An out-of-range index on XmlNodeList returns null, so this also catches a file with no
      // such element.
      if (elementList[0] == null)
        throw new Exception("Can't find the root node <FloatingText> in floatingText.xml");

      XmlNodeList texts = elementList[0].SelectNodes("Text");

      // Load all texts

      foreach (XmlElement element in texts)
      {
        // Load the values from XML
        FloatingText newText = new FloatingText(element.GetAttribute("name"));
        // A missing or malformed numeric attribute makes Parse throw, which stops the whole
        // precache.
        newText.m_text = element.GetAttribute("text");
        newText.m_lifeTime = float.Parse(
          element.GetAttribute("lifeTime"), FileParsing.Culture);
        newText.m_distance = int.Parse(
          element.GetAttribute("distance"), FileParsing.Culture);
        // The file gives a whole percentage, for example 40 becomes 0.4.
        newText.m_percentInMiddle = (int.Parse(
          element.GetAttribute("percentMiddleColor"), FileParsing.Culture)) / 100f;
        newText.DrawOrder = int.Parse(
          element.GetAttribute("layer"), FileParsing.Culture);
        

        // Without color elements the text fades from transparent white to opaque white and back.
        // Vector4 is a struct, so end gets its own copy of start.
        Vector4 start = new Vector4(1, 1, 1, 0);
        Vector4 middle = new Vector4(1, 1, 1, 1);
        Vector4 end = start;

        XmlElement startColor = (XmlElement)element.SelectSingleNode("StartColor");
        if (startColor != null)
        {
          // Each channel must be 0 to 255 or byte.Parse throws. Dividing by 255 maps it to 0..1.
          start.X = byte.Parse(startColor.GetAttribute("r")) / 255f;
          start.Y = byte.Parse(startColor.GetAttribute("g")) / 255f;
          start.Z = byte.Parse(startColor.GetAttribute("b")) / 255f;
          start.W = byte.Parse(startColor.GetAttribute("a")) / 255f;
        }

        XmlElement middleColor = (XmlElement)element.SelectSingleNode("MiddleColor");
        if (middleColor != null)
        {
          middle.X = byte.Parse(middleColor.GetAttribute("r")) / 255f;
          middle.Y = byte.Parse(middleColor.GetAttribute("g")) / 255f;
          middle.Z = byte.Parse(middleColor.GetAttribute("b")) / 255f;
          middle.W = byte.Parse(middleColor.GetAttribute("a")) / 255f;
        }

        XmlElement endColor = (XmlElement)element.SelectSingleNode("EndColor");
        if (endColor != null)
        {
          end.X = byte.Parse(endColor.GetAttribute("r")) / 255f;
          end.Y = byte.Parse(endColor.GetAttribute("g")) / 255f;
          end.Z = byte.Parse(endColor.GetAttribute("b")) / 255f;
          end.W = byte.Parse(endColor.GetAttribute("a")) / 255f;
        }

        newText.m_startColor = new Color(start);
        newText.m_middleColor = new Color(middle);
        newText.m_endColor = new Color(end);

        // Set default values

        newText.m_speed = -newText.m_distance/newText.m_lifeTime;
        // The speed set above is negative because screen Y grows downward. For example, distance
        // 60 over lifeTime 2 gives -30 pixels per second.
        newText.Visible = true;
        newText.Enabled = true;

        newText.m_currentColor = newText.m_startColor;
        // For example, lifeTime 2 and 0.4 give 0.4, so the middle color is held from 0.6 s to 1.4
        // s.
        newText.m_middleDelta = newText.m_lifeTime*newText.m_percentInMiddle/2;

        // A later entry with the same name replaces an earlier one.
        s_cache[newText.m_name] = newText;
      }
    }

    public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
    {
      // The font is static and loaded once for all instances.
      if (m_font == null)
        m_font = contentManager.Load<SpriteFont>("FloatingText");
    }

    public override void UnloadContent(ContentManager contentManager)
    {
      base.UnloadContent(contentManager);
    }

    public override void Update(float deltaTime)
    {
      m_timeElapsed += deltaTime;

      // The position and color are still updated on this frame.
      if (m_timeElapsed >= m_lifeTime)
      {
        Visible = false;
        Enabled = false;
      }

      m_position.Y += m_speed * deltaTime;

      // Using the example above, this blends start to middle over 0 to 0.6 s, holds middle until
      // 1.4 s, then blends middle to end, reaching end at 2 s.
      if (m_timeElapsed < m_lifeTime/2-m_middleDelta)
      {
        float prozentStart = m_timeElapsed / (m_lifeTime / 2 - m_middleDelta);
        Vector4 color = m_startColor.ToVector4() * (1 - prozentStart) +
          m_middleColor.ToVector4() * (prozentStart);

        m_currentColor = new Color(color);
      }
      else if (m_timeElapsed > m_lifeTime / 2 + m_middleDelta)
      {
        float timeGone = m_timeElapsed - (m_lifeTime / 2 + m_middleDelta);
        float prozentEnd = timeGone/(m_lifeTime /2-m_middleDelta);
        Vector4 color = m_middleColor.ToVector4() * (1 - prozentEnd) +
          m_endColor.ToVector4() * prozentEnd;

        m_currentColor = new Color(color);
      }
      else
      {
        m_currentColor = m_middleColor;
      }
    }

    public override void Draw(ref Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
    {
      spriteBatch.DrawString(m_font, m_text, m_position, m_currentColor);
    }


    /// <summary>
    /// Starts the floating text with the given values
    /// </summary>
    /// <param name="position">Starting position</param>
    public void Start(Vector2 position)
    {
      // Resets all per-instance state, so an object can be started again.
      m_position = position;
      m_timeElapsed = 0;
      m_currentColor = m_startColor;

      Visible = true;
      Enabled = true;
    }

    /// <summary>
    /// Creates a new floating text class attached on the current state
    /// </summary>
    /// <param name="name">Name of the floating text</param>
    /// <param name="position">Start position</param>
    public static void Spawn(String name, Vector2 position)
    {
      // The text is added to whichever state is current at the time of the call.
      State s = PiratefishGame.CurrentState;
      FloatingText t = new FloatingText(name);
      t.Start(position);

      s.AddObject(t);
    }

    private string m_name; // Name of the floating text, used to choose the text in the xml
    private string m_text; // Text to show
    private float m_lifeTime; // Duration of the floating text
    private float m_distance; // Going up this distance (will decreas the Y value)
    private float m_percentInMiddle; // Percentage of lifetime which the m_middleColor is drawn
    private Vector2 m_position; // Relative position to upper left current level
    private float m_speed; // Total will be going up m_distance pixels during m_lifeTime
    private Color m_startColor; // Start color
    private Color m_middleColor; // Middle color
    private Color m_endColor; // End color - if m_middleColor != m_startColor the color will blend during runtime
    private Color m_currentColor; // Current color of the text
    private float m_timeElapsed; // How long is the object alive
    private float m_middleDelta; // m_lifeTime/2 +- m_middleDelta = position of middle
  }
}
