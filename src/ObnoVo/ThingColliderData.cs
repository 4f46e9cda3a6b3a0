/*
 * Parses a thing's collision grid from its XML Data text once and returns it turned to one of four
 * facings. Init must run before GetGridsData, which reads the array that Init caches. Down returns
 * that cached array itself. Right and Left return quarter turns with rows and columns swapped, Up
 * returns a half turn, and any other direction gives an empty 0x0 array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    public class ThingColliderData
    {
        private class _DataTemp
        {
            public int[,] Datas = new int[0, 0];
        }
        public class WorkOffsetData
        {
            [XmlAttribute]
            public int Index;
            [XmlAttribute]
            public float X;
            [XmlAttribute]
            public float Y;
            [XmlAttribute]
            public float Z;
            [XmlAttribute]
            public float Ang;
        }
        [XmlElement("Data")]
        public string datatxt;
        [XmlArrayItem("li")]
        public List<WorkOffsetData> WorkOffset;
        public Vector2 Offset = Vector2.zero;
        [XmlIgnore]
        _DataTemp dataTemp;
        public ThingColliderData()
        {
        }
        public void Init()
        {
            if (dataTemp != null)
            {
                return;
            }
            // Wraps the trimmed text as {'Datas':[...]}, so "[1,1],[0,1]" becomes a 2x2 grid; once
            // parsed, later calls keep the cached array even if datatxt changes.
            string jstr = "{'Datas':["+datatxt.Trim()+"]}";
            dataTemp = JsonConvert.DeserializeObject<_DataTemp>(jstr);
        }

        public int[,] GetGridsData(g_emThingDir dir)
        {
            int[,] res = new int[0,0];
            if (dir == g_emThingDir.Down)
            {
                // Shares the cached array, so writing into the result changes the stored grid.
                res = dataTemp.Datas;
            }
            else if (dir == g_emThingDir.Right)
            {
                int lines = dataTemp.Datas.GetLength(0);
                int rows = dataTemp.Datas.GetLength(1);
                int tr = 0;
                // Here lines holds the source row count and rows its column count; output row k is
                // source column rows-1-k, so [[a,b,c],[d,e,f]] becomes [[c,f],[b,e],[a,d]].
                res = new int[rows, lines];
                for (int i = rows -1; i >= 0; i--)
                {
                    for (int j = 0; j < lines; j++)
                    {
                        res[tr, j] = dataTemp.Datas[j, i];
                    }
                    tr++;
                }
            }
            else if (dir == g_emThingDir.Left)
            {
                int lines = dataTemp.Datas.GetLength(0);
                int rows = dataTemp.Datas.GetLength(1);
                // Output row j is source column j read bottom to top, so the same example becomes
                // [[d,a],[e,b],[f,c]].
                res = new int[rows, lines];
                for (int j = rows - 1; j >= 0; j--)
                {
                    int tr = 0;
                    for (int i = lines - 1; i >= 0; i--)
                    {
                        res[j, tr] = dataTemp.Datas[i, j];
                        tr++;
                    }
                }
            }
            else if (dir == g_emThingDir.Up)
            {
                int lines = dataTemp.Datas.GetLength(0);
                int rows = dataTemp.Datas.GetLength(1);
                int tr = 0;
                // Both indices are reversed, so the example becomes [[f,e,d],[c,b,a]].
                res = new int[lines, rows];
                for (int i = lines - 1; i >= 0; i--)
                {
                    int tl = 0;
                    for (int j = rows - 1; j >= 0; j--)
                    {
                        res[tr, tl] = dataTemp.Datas[i, j];
                        tl++;
                    }
                    tr++;
                }
            }
            return res;
        }
    }
}
