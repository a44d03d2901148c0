/*
 * Holds one note: the user who wrote it, its message and its timestamp.
 */
using System;
using Newtonsoft.Json;

namespace App.WebService
{
    public class ReportNote
    {
        public string User { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
    }

}
