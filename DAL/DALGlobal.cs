/*
 * Supplies the database path, under the application base directory, that most data classes open.
 */
using System;

namespace DAL
{
    public class DALGlobal
    {
        public DALGlobal() { }
        public static string DbFullPath = AppDomain.CurrentDomain.BaseDirectory + @"VIDaaSConnect001";
    }
}
