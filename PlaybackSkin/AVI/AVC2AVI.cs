/*
 * Declares the native TransformFile call in AVC2AVI.dll, which takes Unicode input and output
 * paths and a cdecl callback receiving state and percent.
 */
using System.Runtime.InteropServices;

namespace AVI
{
    public class AVC2AVI
    {

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Filter(int state, int percent);

        [DllImport("AVC2AVI.dll", CharSet = CharSet.Unicode)]
        public static extern int 
            TransformFile(
				string input, string output,
				Filter ff);
    }
}
