// Stand-in for UnityEngine (Unity 4.6 API): LayerMask with a fixed layer table.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers plus the project's user layers (8 and up). A name not in the table gets the
        // next free layer on first use, so every name the code asks for has a stable id within a run.
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
            for (int i = 0; i < builtIn.Length; i++) s_Names[i] = builtIn[i];
            string[] user = { "PureGUI", "PureGUI_BlurRenderer3D", "PureGUI_Clipping", "PureGUI_Asteroids", "MainBubbles",
                "AsteroidBubbles", "AsteroidsMap", "NoZOrder" };
            for (int i = 0; i < user.Length; i++) s_Names[8 + i] = user[i];
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.m_Mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                for (int i = 0; i < 32; i++)
                {
                    if (s_Names[i] == layerName) return i;
                }
                for (int i = 8; i < 32; i++)
                {
                    if (s_Names[i] == null)
                    {
                        s_Names[i] = layerName;
                        return i;
                    }
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            return s_Names[layer] ?? "";
        }
    }
}
