using System.Collections.Generic;
using System.IO;
using System.Text;
using de.garneno.EB.Mobile.UI;
using UnityEngine;

namespace de.garneno.EB.Mobile.EARGLE
{
    /// <summary>
    /// Saves a ScreenshotWorker to a binary file and fills a worker back from it through
    /// FillWorkerFromFile. Numbers are little-endian (BinaryWriter), textures are stored as PNG.
    /// A texture used more than once (screenFixedScreenshot is often the screenshot itself, and
    /// picture is made from screenFixedScreenshot) is written once and shared again on loading.
    /// </summary>
    public static class ScreenshotWorkerSerializer
    {
        private static readonly byte[] FILE_MAGIC = Encoding.ASCII.GetBytes("EBSW");
        private const int FILE_VERSION = 1;

        // Texture references: no texture, a new PNG follows, otherwise the index of a texture
        // already written in this file.
        private const int TEXTURE_NULL = -1;
        private const int TEXTURE_NEW = -2;

        /// <summary>
        /// The file is written in full to memory first, so a failed encoding leaves an earlier
        /// file at the same path untouched. Mask and picture may still be null before the
        /// segmentation result arrives.
        /// </summary>
        public static void ToFile(ScreenshotWorker worker, string path)
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    List<Texture2D> writtenTextures = new List<Texture2D>();

                    writer.Write(FILE_MAGIC);
                    writer.Write(FILE_VERSION);

                    WriteString(writer, worker.dateTimeStr);
                    writer.Write((int)worker.Status);
                    // camRotation already contains floorRotation, and FillWorkerFromFile resets
                    // floorRotation to 0, so the loaded worker reports the same rotation.
                    WriteQuaternion(writer, worker.camRotation);
                    writer.Write(worker.camHeight);
                    writer.Write(worker.imageWidth);
                    WriteTexture(writer, worker.screenshot, writtenTextures);
                    WriteTexture(writer, worker.screenFixedScreenshot, writtenTextures);
                    WriteSprite(writer, worker.pictureMask, writtenTextures);
                    WriteSprite(writer, worker.picture, writtenTextures);
                    writer.Write((int)worker.orientation);
                    writer.Write(worker.Interactable);
                    WriteString(writer, worker.savePath);
                    writer.Write(worker.floorRotation);

                    if (worker.camParas != null)
                    {
                        writer.Write(true);
                        writer.Write(worker.camParas.GetBytes());
                    }
                    else
                    {
                        writer.Write(false);
                    }
                }
                data = stream.ToArray();
            }

            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// The worker must have run Awake and InitWorker(..., fromScreenshot: false) before, as
        /// PhotoTabManager.LoadWorker does. savePath becomes the file that was read, so RemoveFile
        /// deletes that file even if it was moved since it was written.
        /// </summary>
        public static void FileToWorker(ref ScreenshotWorker worker, string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                List<Texture2D> readTextures = new List<Texture2D>();

                byte[] magic = reader.ReadBytes(FILE_MAGIC.Length);
                for (int i = 0; i < FILE_MAGIC.Length; i++)
                {
                    if (magic.Length != FILE_MAGIC.Length || magic[i] != FILE_MAGIC[i])
                    {
                        throw new InvalidDataException("'" + path + "' is no saved screenshot worker");
                    }
                }
                int version = reader.ReadInt32();
                if (version != FILE_VERSION)
                {
                    throw new InvalidDataException("'" + path + "' has unknown version " + version);
                }

                string dateTimeStr = ReadString(reader);
                PhotoTabManager.Status status = (PhotoTabManager.Status)reader.ReadInt32();
                Quaternion camRotation = ReadQuaternion(reader);
                float camHeight = reader.ReadSingle();
                float imageWidth = reader.ReadSingle();
                Texture2D screenshot = ReadTexture(reader, readTextures);
                Texture2D screenFixedScreenshot = ReadTexture(reader, readTextures);
                Sprite mask = ReadSprite(reader, readTextures);
                Sprite picture = ReadSprite(reader, readTextures);
                ScreenOrientation orientation = (ScreenOrientation)reader.ReadInt32();
                bool interactable = reader.ReadBoolean();
                string savedPath = ReadString(reader);
                float floorRotation = reader.ReadSingle();
                CamViewport camParas = null;
                if (reader.ReadBoolean())
                {
                    camParas = new CamViewport(reader.ReadBytes(CamViewport.size));
                }

                if (savedPath != path)
                {
                    Debug.Log("ScreenshotWorker saved as '" + savedPath + "' is loaded from '" + path + "'");
                }

                worker.FillWorkerFromFile(dateTimeStr, status, camRotation, camHeight, imageWidth, screenshot,
                    screenFixedScreenshot, mask, picture, orientation, interactable, path, floorRotation, camParas);
            }
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static void WriteQuaternion(BinaryWriter writer, Quaternion q)
        {
            writer.Write(q.x);
            writer.Write(q.y);
            writer.Write(q.z);
            writer.Write(q.w);
        }

        private static Quaternion ReadQuaternion(BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            float w = reader.ReadSingle();
            return new Quaternion(x, y, z, w);
        }

        private static void WriteTexture(BinaryWriter writer, Texture2D tex, List<Texture2D> writtenTextures)
        {
            if (tex == null)
            {
                writer.Write(TEXTURE_NULL);
                return;
            }

            int index = writtenTextures.IndexOf(tex);
            if (index >= 0)
            {
                writer.Write(index);
                return;
            }

            byte[] png = tex.EncodeToPNG();
            writer.Write(TEXTURE_NEW);
            writer.Write(png.Length);
            writer.Write(png);
            writtenTextures.Add(tex);
        }

        private static Texture2D ReadTexture(BinaryReader reader, List<Texture2D> readTextures)
        {
            int reference = reader.ReadInt32();
            if (reference == TEXTURE_NULL)
            {
                return null;
            }
            if (reference != TEXTURE_NEW)
            {
                return readTextures[reference];
            }

            int length = reader.ReadInt32();
            byte[] png = reader.ReadBytes(length);
            // LoadImage replaces size and format with those of the PNG.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(png);
            readTextures.Add(tex);
            return tex;
        }

        /// <summary>
        /// The worker makes its sprites over the whole texture with the pivot in the centre, so
        /// only the texture and pixelsPerUnit are stored.
        /// </summary>
        private static void WriteSprite(BinaryWriter writer, Sprite sprite, List<Texture2D> writtenTextures)
        {
            if (sprite == null)
            {
                writer.Write(false);
                return;
            }

            writer.Write(true);
            writer.Write(sprite.pixelsPerUnit);
            WriteTexture(writer, sprite.texture, writtenTextures);
        }

        private static Sprite ReadSprite(BinaryReader reader, List<Texture2D> readTextures)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }

            float pixelsPerUnit = reader.ReadSingle();
            Texture2D tex = ReadTexture(reader, readTextures);
            if (tex == null)
            {
                return null;
            }
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        }
    }
}
