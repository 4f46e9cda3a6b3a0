/*
 * Writes and reads game saves under the saves folder. Each save holds serialized game state plus
 * an AES-encrypted header with the version, the game mode and a text-format flag. Save either
 * compresses UTF-8 JSON through BuildSaveFile and SevenZipHelper or, in text mode, writes a header
 * padded to 100 characters followed by the raw JSON. Load reverses this: UpZip picks the format
 * from the header and produces a temporary .osave file, which Load parses and then deletes.
 * Instance is set by Init and cleared by Destroy.
 */
using System;
using Newtonsoft.Json;
using SevenZip;
using System.Text;
using System.IO;
using Assets;
using UnityEngine;

namespace ObnoVo
{
    public class SaveMgr : IManagerModule
    {
        /// <summary>
        /// Serialized, encrypted and stored at the front of every save. T is true only for
        /// text-mode files, and UpZip reads it back through GameUlt.GetFileHead to choose how to
        /// unpack.
        /// </summary>
        public struct SaveHead
        {
            public float V;
            public g_emGameMode M;
            public bool T;
        }
        public static SaveMgr Instance;
        public SaveMgr() { }
        public override void Init()
        {
            Instance = this;
        }
        /// <summary>
        /// Saves an already serialized JSON string, and an empty js writes nothing. A given file
        /// name is used as is. Otherwise auto &gt; 0 gives a name such as "AutoSave3" for auto = 3,
        /// because null plus a string yields just the string, and auto ≤ 0 gives a timestamp name.
        /// </summary>
        public void Save(string js, string file = null, int auto = 0, g_emGameMode mode = g_emGameMode.Normal, bool txt = false)
        {
            if (string.IsNullOrEmpty(js))
                return;
            if(System.IntPtr.Size == 4)
            {//32位的强制用文本模式
                txt = true;
            }
            Directory.CreateDirectory(GFileUtil.LocateFile(string.Format("/saves")));
            string reFile = file;
            if (file == null)
            {
                if (auto > 0)
                    reFile += "AutoSave" + auto;
                else
                {
                    reFile = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
                }
            }
            string path = GFileUtil.LocateFile(string.Format("/saves/{0}.save", reFile));
            // All writing goes to path + "b" first, and the real .save is replaced only at the
            // end. A write that throws therefore leaves any earlier save at path untouched.
            string path2 = path + "b";
            try
            {
                if (!txt)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(js);
                    MemoryStream ms = new MemoryStream(bytes);
                    try
                    {
                        File.Delete(path2);
                        // Application.version must parse as a float, or float.Parse throws and the
                        // save is abandoned.
                        BuildSaveFile(ms, path2, float.Parse(Application.version), mode);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    ms.Dispose();
                    ms.Close();
                }
                else
                {
                    // The header is encrypted with T = true to mark the text format for UpZip.
                    var head = Assets.USecurity.AES.Encrypt(JsonConvert.SerializeObject(new SaveHead() { V = float.Parse(Application.version), M = mode, T = true }), "SAVE_HEAD_KEY_PLACEHOLDER");
                    // Pads the encrypted header with spaces up to 100 characters. UpZip skips
                    // exactly 100 bytes, so this fixed width is what lets it find where the JSON
                    // begins. A header of 100 or more characters gets no padding.
                    int length = 100 - head.Length;
                    for(int i =0; i < length; i++)
                    {
                        head += ' ';
                    }
                    StreamWriter writer0 = new StreamWriter(path2);
                    writer0.Write(head);
                    writer0.Write(js);
                    writer0.Close();
                    writer0.Dispose();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            // Delete then Move swaps the finished temporary file into place, since File.Move fails
            // if the destination still exists.
            File.Delete(path);
            File.Move(path2, path);
        }
        /// <summary>
        /// Serializes an object with GameWatch.JsonSetting and writes the compressed format
        /// straight to the final path, with no temporary-file swap and no text mode. File naming
        /// follows the same rule as the string overload.
        /// </summary>
        public void Save(object data, string file = null, int auto = 0, g_emGameMode mode = g_emGameMode.Normal)
        {
            Directory.CreateDirectory(GFileUtil.LocateFile(string.Format("/saves")));
            string reFile = file;
            if (file == null)
            {
                if (auto > 0)
                    reFile += "AutoSave" + auto;
                else
                {
                    reFile = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
                }
            }
            string jsonStr = string.Empty;
            try
            {
                jsonStr = JsonConvert.SerializeObject(data,GameWatch.JsonSetting);
            }
            catch (Exception e)
            {
                // A serialization failure is logged and reported to the player. jsonStr stays
                // empty, so no file is written.
                KLog.Log(KLogLevel.Error, e.ToString());
                Wnd_Message.Show("非常抱歉！存档失败。\n愤怒的您可能会责怪开发团队，您的确有理由这样做，这本不应该发生。\n我们非常抱歉！请尝试再次存档或者读取旧的存档。\n如果需要支持或者报告问题，请发送邮件至:support@savehelp.example。");
            }            
            if (!string.IsNullOrEmpty(jsonStr))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(jsonStr);
                MemoryStream ms = new MemoryStream(bytes);
                string path = GFileUtil.LocateFile(string.Format("/saves/{0}.save", reFile));
                BuildSaveFile(ms, path, float.Parse(Application.version), mode);
                ms.Dispose();
                ms.Close();
            }
        }
        /// <summary>
        /// Compresses the stream into path and hands the encrypted header, with T left false, to
        /// SevenZipHelper.Zip.
        /// </summary>
        void BuildSaveFile(Stream st, string path, float v, g_emGameMode mode)
        {
            var head = Assets.USecurity.AES.Encrypt(JsonConvert.SerializeObject(new SaveHead() { V = v, M = mode }), "SAVE_HEAD_KEY_PLACEHOLDER");
            // In 32-bit processes a full collection runs before compression, freeing memory in the
            // smaller address space.
            if(System.IntPtr.Size == 4)
            {
                System.GC.Collect();
            }
            SevenZipHelper.Zip(st, path, head);
        }
        /// <summary>
        /// Parses the string argument itself as JSON rather than reading a file. Any parse error is
        /// logged and default(T) is returned.
        /// </summary>
        public T LoadFromTxt<T>(string path) where T : new()
        {
            T t = default(T);
            try
            {
                t = JsonConvert.DeserializeObject<T>(path,GameWatch.JsonSetting);
            }catch(Exception e)
            {
                KLog.Log(KLogLevel.Error, e.ToString());
            }
            return t;
        }
        /// <summary>
        /// Turns the .save at OriPath into plain content at destPath. Compressed saves are
        /// unzipped, and text saves are copied without their first 100 bytes, which is the padded
        /// header written by Save.
        /// </summary>
        void UpZip(string OriPath, string destPath, bool head = false)
        {
            if (!GameUlt.GetFileHead(OriPath).T)
            {
                SevenZipHelper.Unzip(OriPath, destPath, true);
            }
            else
            {
                FileStream f = new FileStream(OriPath, FileMode.Open);
                byte[] data = new byte[100];
                f.Read(data, 0, 100);
                byte[] write = new byte[f.Length - 100];
                f.Read(write, 0, (int)f.Length - 100);
                f.Close();
                f.Dispose();
                FileStream f1 = new FileStream(destPath, FileMode.Create);
                f1.Write(write, 0, write.Length);
                f1.Close();
                f1.Dispose();
            }
        }
        /// <summary>
        /// Loads the named save by unpacking it to a sibling .osave file, parsing that file and
        /// deleting it. If unpacking fails, any partial .osave is deleted. If reading or parsing
        /// fails, the error is only logged and default(T) is returned.
        /// </summary>
        public T Load<T>(string path) where T : new()
        {
            string path2 = GFileUtil.LocateFile(string.Format("/saves/{0}.save", path));
            try
            {
                UpZip(path2, path2.Replace(".save", ".osave"), true);
            }
            catch (Exception e)
            {
                KLog.Log(KLogLevel.Error, e.ToString());
                File.Delete(path2.Replace(".save", ".osave"));
            }
            path2 = path2.Replace(".save", ".osave");
            T t = default(T);
            try
            {
                StreamReader reader = new StreamReader(path2);
                char[] chars = new char[1];
                reader.Read(chars, 0, 1);
                // A leading 'v' marks a first line that is dropped before parsing. Any other first
                // character has already been consumed, so it is put back in front of the rest.
                if (chars[0] == 'v')//版本前进
                {
                    reader.ReadLine();
                    t = JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), GameWatch.JsonSetting);
                }
                else
                {
                    t = JsonConvert.DeserializeObject<T>(chars[0]+reader.ReadToEnd(), GameWatch.JsonSetting);
                }
                reader.Close();
                reader.Dispose();
                // The temporary .osave is removed only after a successful parse, so on an
                // exception it stays on disk.
                File.Delete(path2);
            }
            catch(Exception e)
            {
                KLog.Log(KLogLevel.Error, e.ToString());
            }
            return t;
        }
        /// <summary>
        /// Parses the first line of the save file as a float. Any read or parse error is logged and
        /// 0 is returned.
        /// </summary>
        public float GetVersion(string path)
        {
            string path2 = GFileUtil.LocateFile(string.Format("/saves/{0}.save", path));
            float f = 0f;
            try
            {
                StreamReader reader = new StreamReader(path2);
                f = float.Parse(reader.ReadLine());
                reader.Close();
            }
            catch (Exception e)
            {
                KLog.Log(KLogLevel.Error, e.ToString());
            }
            return f;
        }
        public override void Destroy()
        {
            Instance = null;
        }
    }
}
