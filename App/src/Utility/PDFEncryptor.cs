/*
 * Encrypts PDFs, from a file or from memory, by calling the qpdf C library through P/Invoke. Both
 * public methods run init, read, init write, set encryption, write and cleanup, in that order.
 * They stop at the first nonzero return and report success only when every step returned 0. A
 * shared lock serialises all native use, so only one encryption runs at a time across threads.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Utility
{
    public static class PdfEncryptor
    {
        /// <summary>
        /// Both public methods hold this lock for their whole native sequence.
        /// </summary>
        static readonly object _sync = new object();

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr qpdf_init();

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void qpdf_cleanup(ref IntPtr qpdfData);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 qpdf_read(IntPtr qpdfdata, [MarshalAs(UnmanagedType.LPStr)] String fileName, IntPtr password);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 qpdf_read_memory(IntPtr qpdf, [MarshalAs(UnmanagedType.LPStr)] String description, IntPtr buffer, UInt64 size, IntPtr password);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt64 qpdf_get_buffer_length(IntPtr qpdf);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void qpdf_set_object_stream_mode(IntPtr qpdf, Int32 mode);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void qpdf_set_qdf_mode(IntPtr qpdf, Int32 value);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 qpdf_init_write(IntPtr qpdf, [MarshalAs(UnmanagedType.LPStr)] string fileName);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 qpdf_init_write_memory(IntPtr qpdf);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 qpdf_write(IntPtr qpdf);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void qpdf_set_r6_encryption_parameters2(IntPtr qpdf,
               [MarshalAs(UnmanagedType.LPStr)] string user_password,
               [MarshalAs(UnmanagedType.LPStr)] string owner_password,
               Int32 allow_accessibility,
               Int32 allow_extract,
               Int32 allow_assemble,
               Int32 allow_annotate_and_form,
               Int32 allow_form_filling,
               Int32 allow_modify_other,
               Int32 print,
               Int32 encrypt_metadata);

        [DllImport("qpdf28.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr qpdf_get_buffer(IntPtr qpdf);

        /// <summary>
        /// Reads infile without a password and writes the encrypted copy to outfile. Cleanup runs
        /// whichever step failed, releasing the qpdf object.
        /// </summary>
        public static Boolean EncryptFile(String infile, String outfile, String password)
        {
            lock(_sync)
            {
                var Result = 0;
                var qpdfData = qpdf_init();
                Result = qpdf_read(qpdfData, infile, IntPtr.Zero);
                if (Result == 0)
                {
                    Result = qpdf_init_write(qpdfData, outfile);
                    if (Result == 0)
                    {
                        // The same password serves as both user and owner password. In the
                        // declared parameter order, every allow_ argument is 0, while print and
                        // encrypt_metadata get 1.
                        qpdf_set_r6_encryption_parameters2(qpdfData, password, password, 0, 0, 0, 0, 0, 0, 1, 1);
                        Result = qpdf_write(qpdfData);
                    }
                }
                qpdf_cleanup(ref qpdfData);

                return Result == 0;
            }
        }

        /// <summary>
        /// Runs the same sequence as EncryptFile, but on buffers. outFile starts as an empty array,
        /// so on failure the caller gets zero bytes rather than null.
        /// </summary>
        public static Boolean EncryptPdfBytes(byte[] inFile, out byte[] outFile, string password)
        {
            lock (_sync)
            {
                var Result = 0;
                outFile = new byte[0];
                // The managed bytes are copied into unmanaged memory for qpdf to read. FreeHGlobal
                // releases that memory only after cleanup, once qpdf is done with the object.
                var inFilePtr = Marshal.AllocHGlobal(inFile.Length);
                Marshal.Copy(inFile, 0, inFilePtr, inFile.Length);
                var qpdfData = qpdf_init();
                Result = qpdf_read_memory(qpdfData, string.Empty, inFilePtr, (ulong)inFile.Length, IntPtr.Zero);
                if (Result == 0)
                {
                    Result = qpdf_init_write_memory(qpdfData);
                    if (Result == 0)
                    {
                        qpdf_set_r6_encryption_parameters2(qpdfData, password, password, 0, 0, 0, 0, 0, 0, 1, 1);
                        Result = qpdf_write(qpdfData);
                        if (Result == 0)
                        {
                            // The output buffer belongs to the qpdf object, so it is copied into a
                            // managed array here, before cleanup releases it.
                            var buflen = qpdf_get_buffer_length(qpdfData);
                            var bufferPtr = qpdf_get_buffer(qpdfData);
                            outFile = new byte[buflen];
                            Marshal.Copy(bufferPtr, outFile, 0, (int)buflen);
                        }
                    }
                }
                qpdf_cleanup(ref qpdfData);
                Marshal.FreeHGlobal(inFilePtr);

                return Result == 0;
            }
        }
    }
}
