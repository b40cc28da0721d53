/*
 * Keeps proxy configuration documents in the "Proxy" LiteDB collection of the shared database
 * file. Inserts append without removing earlier entries, reading takes the last document FindAll
 * yields, and removal clears the whole collection. Each call opens and disposes its own database
 * handle.
 */
using INFO;
using LiteDB;
using System;
using System.Linq;

namespace DAL
{
    public class DALProxy
    {
        public INFOProxy? BuscarConfiguracaoProxy()
        {
            INFOProxy? infoProxy = null;

            try
            {
                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    // Obtém a coleção
                    var collection = db.GetCollection<INFOProxy>("Proxy");


                    // The last document FindAll yields is returned, and an empty collection gives
                    // null.
                    infoProxy = collection.FindAll().LastOrDefault();

                }
                return infoProxy;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public bool InserirConfiguracaoProxy(INFOProxy? proxy)
        {
            bool blnRetorno = false;
            try
            {
                

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOProxy>("Proxy");

                   

                    if (proxy != null)
                    {
                        // Earlier configurations stay stored. The unique index on IdProxy, created
                        // after the first insert, makes any later insert with an IdProxy value
                        // already stored fail with an exception.
                        collection.Insert(proxy);
                        // Index document using a document property  
                        collection.EnsureIndex(x => x.IdProxy, true);
                        

                        blnRetorno = true;

                    }
                    else
                    {
                        throw new Exception("Proxy não pode ser nula.");
                    }
                    return blnRetorno;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public bool RemoverConfiguracaoProxy()
        {
            bool blnRetorno = false;
            try
            {

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOProxy>("Proxy");

                    int intRemovidos = collection.DeleteAll();
                    blnRetorno = false;
                    // DeleteAll returns the number of removed documents, so an already empty
                    // collection yields false.
                    if (intRemovidos > 0)
                    {
                        blnRetorno = true;
                    }

                }
                return blnRetorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
