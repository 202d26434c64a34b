// Stand-in for the Tao.DevIl binding, which no registry serves: only the members that MelsaTor's
// sGl.LoadTexture calls, each a DllImport into Debian's DevIL (libIL.so.1, libILUT.so.1).
using System.Runtime.InteropServices;

namespace Tao.DevIl
{
    public static class Il
    {
        const string Lib = "libIL.so.1";

        public const int IL_IMAGE_WIDTH = 0x0DE4;
        public const int IL_IMAGE_HEIGHT = 0x0DE5;

        [DllImport(Lib)]
        public static extern void ilInit();

        [DllImport(Lib)]
        public static extern void ilGenImages(int num, out int images);

        [DllImport(Lib)]
        public static extern void ilBindImage(int image);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ilLoadImage(string fileName);

        [DllImport(Lib)]
        public static extern int ilGetInteger(int mode);

        [DllImport(Lib)]
        public static extern void ilDeleteImage(int image);
    }

    public static class Ilut
    {
        const string Lib = "libILUT.so.1";

        public const int ILUT_OPENGL = 0;

        [DllImport(Lib)]
        public static extern void ilutInit();

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ilutRenderer(int renderer);

        [DllImport(Lib)]
        public static extern int ilutGLBindTexImage();
    }
}
