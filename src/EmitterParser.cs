/*
 * Copies sprite and particle-emitter settings from XML elements into variables the caller passes
 * by ref, and parses every number with FileParsing.Culture rather than the current culture.
 * ParseSprite reads a name, a file and a source rectangle from a single element's attributes.
 * ParseVariable scans an emitter's Variable children for the one whose name matches and copies its
 * three floats.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;

namespace Piratfisk
{
    class EmitterParser
    {
        public static void ParseSprite(XmlElement spriteElement, ref string name, ref string file, ref Rectangle rectangle)
        {
            name = spriteElement.GetAttribute("name");
            file = spriteElement.GetAttribute("file");

            rectangle.X = int.Parse(spriteElement.GetAttribute("x"), FileParsing.Culture);
            rectangle.Y = int.Parse(spriteElement.GetAttribute("y"), FileParsing.Culture);
            rectangle.Width = int.Parse(spriteElement.GetAttribute("width"), FileParsing.Culture);
            rectangle.Height = int.Parse(spriteElement.GetAttribute("height"), FileParsing.Culture);
        }

        public static void ParseVariable(XmlElement emitterElement, string name, ref RandomData data)
        {
            XmlNodeList list = emitterElement.SelectNodes("Variable");

            if (null == list)
            {
                throw new Exception("Error loading particle.xml! The <Variable> node " + name + " could not be found!");
            }

            // If no Variable has a matching name, data keeps the values it came in with. If
            // several match, only the first one is read, because of the break.
            foreach (XmlElement variableElement in list)
            {
                if (variableElement.GetAttribute("name") == name)
                {
                    data.randMin = float.Parse(variableElement.GetAttribute("randMin"), FileParsing.Culture);
                    data.randMax = float.Parse(variableElement.GetAttribute("randMax"), FileParsing.Culture);
                    data.baseValue = float.Parse(variableElement.GetAttribute("base"), FileParsing.Culture);
                    
                    break;
                }
            }
        }


    }
}
