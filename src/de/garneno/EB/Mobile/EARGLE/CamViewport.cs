/*
 * Captures a camera's projection settings and turns them into a fixed 100-byte block and back. One
 * constructor copies the values from a live Camera, GetBytes writes them in a set order, and the
 * byte-array constructor reads that same order, so a block written by GetBytes and read back
 * compares Equal to its source. The private Rect, Vector4 and Matrix4x4 helpers do the per-field
 * packing, and both directions must change together whenever the layout does. Floats are written
 * in BitConverter's platform byte order.
 */
using System.Text;
using System;
using de.garneno.EB.Mobile.UI;
using UnityEngine;

namespace de.garneno.EB.Mobile.EARGLE
{
    public class CamViewport
    {
        /// <summary>
        /// Copies the camera's current values, so later changes to the camera are not reflected
        /// here.
        /// </summary>
        public CamViewport(Camera cam)
        {
            fov = cam.fieldOfView;
            aspect = cam.aspect;
            rect = cam.rect;
            stereoSeperation = cam.stereoSeparation;
            stereoConvergence = cam.stereoConvergence;
            depth = cam.depth;
            projectionMatrix = cam.projectionMatrix;
        }

        /// <summary>
        /// Expects at least size (100) bytes laid out as GetBytes writes them; a shorter array
        /// makes BitConverter or Buffer.BlockCopy throw. Layout: fov at 0, aspect at 4, rect at 8
        /// to 23, stereo separation at 24, convergence at 28, depth at 32, matrix from 36.
        /// </summary>
        public CamViewport(byte[] bytes)
        {
            int offset = 0;
            fov = BitConverter.ToSingle(bytes, 0);
            offset += sizeof(float);

            aspect = BitConverter.ToSingle(bytes, offset);
            offset += sizeof(float);

            // The rect is copied into its own 16-byte array because ToRect reads from index 0
            // rather than taking an offset.
            byte[] rectBytes = new byte[sizeof(float) * 4];
            Buffer.BlockCopy(bytes, offset, rectBytes, 0, sizeof(float) * 4);
            rect = ToRect(rectBytes);
            offset += sizeof(float) * 4;

            stereoSeperation = BitConverter.ToSingle(bytes, offset);
            offset += sizeof(float);

            stereoConvergence = BitConverter.ToSingle(bytes, offset);
            offset += sizeof(float);

            depth = BitConverter.ToSingle(bytes, offset);
            offset += sizeof(float);

            // The matrix starts at offset 36 and takes the remaining 64 bytes: 4+4+16+4+4+4+64 =
            // 100.
            projectionMatrix = ToMatrix4x4(bytes, offset);
        }

        public float fov { get; private set; }
        public float aspect { get; private set; }
        public Rect rect { get; private set; }
        public float stereoSeperation { get; private set; }
        public float stereoConvergence { get; private set; }
        public float depth { get; private set; }
        public Matrix4x4 projectionMatrix { get; private set; }
        /// <summary>
        /// Must equal the sum of the field sizes: 9 floats plus 16 matrix floats, 25 × 4 = 100.
        /// GetBytes allocates exactly this, so a larger layout would make its copies throw.
        /// </summary>
        public static int size { get { return 100; } }

        /// <summary>
        /// Each field is turned into bytes first and then copied in at a running offset, so the
        /// order of the copies sets the layout and must match the byte-array constructor.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] data = new byte[size];
            byte[] fovBytes = BitConverter.GetBytes(fov);
            byte[] aspectBytes = BitConverter.GetBytes(aspect);
            byte[] rectBytes = GetBytes(rect);
            byte[] stereoSeperationBytes = BitConverter.GetBytes(stereoSeperation);
            byte[] stereoConvergenceBytes = BitConverter.GetBytes(stereoConvergence);
            byte[] depthBytes = BitConverter.GetBytes(depth);
            byte[] projectionMatrixBytes = GetBytes(projectionMatrix);
            int offset = 0;
            Buffer.BlockCopy(fovBytes, 0, data, offset, fovBytes.Length);
            offset += fovBytes.Length;
            Buffer.BlockCopy(aspectBytes, 0, data, offset, aspectBytes.Length);
            offset += aspectBytes.Length;
            Buffer.BlockCopy(rectBytes, 0, data, offset, rectBytes.Length);
            offset += rectBytes.Length;
            Buffer.BlockCopy(stereoSeperationBytes, 0, data, offset, stereoSeperationBytes.Length);
            offset += stereoSeperationBytes.Length;
            Buffer.BlockCopy(stereoConvergenceBytes, 0, data, offset, stereoConvergenceBytes.Length);
            offset += stereoConvergenceBytes.Length;
            Buffer.BlockCopy(depthBytes, 0, data, offset, depthBytes.Length);
            offset += depthBytes.Length;
            Buffer.BlockCopy(projectionMatrixBytes, 0, data, offset, projectionMatrixBytes.Length);
            offset += projectionMatrixBytes.Length;
            return data;
        }

        public override string ToString()
        {
            string s = "CamViewport\n";
            s += "Field of View: " + fov + "\n";
            s += "aspect: " + aspect + "\n";
            s += "rect: " + rect + "\n";
            s += "stereo Seperation: " + stereoSeperation + "\n";
            s += "stereo Convergence: " + stereoConvergence + "\n";
            s += "depth: " + depth + "\n";
            s += "projection Matrix: " + projectionMatrix + "\n";
            return s;
        }

        /// <summary>
        /// Compares every field with exact float equality, so values that differ only by rounding
        /// are unequal, and a NaN in any field makes the object unequal even to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CamViewport)
            {
                CamViewport p = (CamViewport)obj;
                return (p.fov == fov) && (p.aspect == aspect) && (p.rect.Equals(rect))
                    && (p.stereoSeperation == stereoSeperation)
                    && (p.stereoConvergence == stereoConvergence) && (p.depth == depth)
                    && p.projectionMatrix.Equals(projectionMatrix);
            }
            return false;
        }

        /// <summary>
        /// Writes x, y, then height before width, 4 bytes each; ToRect reads the same order and
        /// puts them back into Rect's (x, y, width, height) argument order.
        /// </summary>
        private byte[] GetBytes(Rect rect)
        {
            byte[] data = new byte[sizeof(float) * 4];
            byte[] xBytes = BitConverter.GetBytes(rect.x);
            byte[] yBytes = BitConverter.GetBytes(rect.y);
            byte[] heightBytes = BitConverter.GetBytes(rect.height);
            byte[] widthBytes = BitConverter.GetBytes(rect.width);

            Buffer.BlockCopy(xBytes, 0, data, 0, xBytes.Length);
            Buffer.BlockCopy(yBytes, 0, data, xBytes.Length, yBytes.Length);
            Buffer.BlockCopy(heightBytes, 0, data, xBytes.Length + yBytes.Length, heightBytes.Length);
            Buffer.BlockCopy(widthBytes, 0, data, xBytes.Length + yBytes.Length + heightBytes.Length, widthBytes.Length);
            return data;
        }

        private Rect ToRect(byte[] bytes)
        {
            float x = BitConverter.ToSingle(bytes, 0);
            float y = BitConverter.ToSingle(bytes, sizeof(float));
            float height = BitConverter.ToSingle(bytes, sizeof(float) * 2);
            float width = BitConverter.ToSingle(bytes, sizeof(float) * 3);
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Stores the matrix column by column, 16 bytes per column; ToMatrix4x4 rebuilds it through
        /// the column constructor, so the order round-trips.
        /// </summary>
        private byte[] GetBytes(Matrix4x4 mat)
        {
            byte[] data = new byte[sizeof(float) * 16];

            byte[] columnOne = GetBytes(mat.GetColumn(0));
            byte[] columnTwo = GetBytes(mat.GetColumn(1));
            byte[] columnThree = GetBytes(mat.GetColumn(2));
            byte[] columnFour = GetBytes(mat.GetColumn(3));

            Buffer.BlockCopy(columnOne, 0, data, 0, columnOne.Length);
            Buffer.BlockCopy(columnTwo, 0, data, columnOne.Length, columnTwo.Length);
            Buffer.BlockCopy(columnThree, 0, data, columnOne.Length + columnTwo.Length, columnThree.Length);
            Buffer.BlockCopy(columnFour, 0, data, columnOne.Length + columnTwo.Length + columnThree.Length, columnFour.Length);
            return data;
        }

        private Matrix4x4 ToMatrix4x4(byte[] bytes, int offset)
        {
            Vector4 columnOne = ToVector4(bytes, offset);
            Vector4 columnTwo = ToVector4(bytes, offset + sizeof(float) * 4);
            Vector4 columnThree = ToVector4(bytes, offset + sizeof(float) * 4 * 2);
            Vector4 columnFour = ToVector4(bytes, offset + sizeof(float) * 4 * 3);
            return new Matrix4x4(columnOne, columnTwo, columnThree, columnFour);
        }

        /// <summary>
        /// Packs x, y, z, w into 16 bytes; every part is 4 bytes long, so the summed lengths give
        /// offsets 0, 4, 8 and 12.
        /// </summary>
        private byte[] GetBytes(Vector4 v)
        {
            byte[] data = new byte[sizeof(float) * 4];
            byte[] xBytes = BitConverter.GetBytes(v.x);
            byte[] yBytes = BitConverter.GetBytes(v.y);
            byte[] zBytes = BitConverter.GetBytes(v.z);
            byte[] wBytes = BitConverter.GetBytes(v.w);

            Buffer.BlockCopy(xBytes, 0, data, 0, xBytes.Length);
            Buffer.BlockCopy(yBytes, 0, data, xBytes.Length, yBytes.Length);
            Buffer.BlockCopy(zBytes, 0, data, xBytes.Length + zBytes.Length, zBytes.Length);
            Buffer.BlockCopy(wBytes, 0, data, xBytes.Length + zBytes.Length + wBytes.Length, wBytes.Length);
            return data;
        }

        /// <summary>
        /// Reads four consecutive floats starting at offset; ToMatrix4x4 steps offset by 16 per
        /// column.
        /// </summary>
        private Vector4 ToVector4(byte[] bytes, int offset)
        {
            float x = BitConverter.ToSingle(bytes, offset);
            float y = BitConverter.ToSingle(bytes, offset + sizeof(float));
            float z = BitConverter.ToSingle(bytes, offset + sizeof(float) * 2);
            float w = BitConverter.ToSingle(bytes, offset + sizeof(float) * 3);
            return new Vector4(x, y, z, w);
        }
    }
}
