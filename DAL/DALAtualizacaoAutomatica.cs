/*
 * Stores, lists and removes update records in a LiteDB collection. That collection lives in its
 * own database file under the application base directory, not at the DALGlobal path the other data
 * classes open. Every method opens the file, works on the collection and disposes the handle, so
 * no connection is shared between calls. Records are keyed by a string Id that gets a new GUID on
 * insert, and removal looks that Id up again. Any exception is rethrown to the caller.
 */
using INFO;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DAL
{
    public class DALAtualizacaoAutomatica
    {
        public bool InserirAtualizacao(INFOAtualizacao pObjAtualizacao)
        {
            bool blnRetorno = false;

            try
            {
                using (var db = new LiteDatabase(AppDomain.CurrentDomain.BaseDirectory + @"ViDaaSConnect.db"))
                {
                    var collection = db.GetCollection<INFOAtualizacao>("AtualizacaoAutomatica");

                    if (pObjAtualizacao != null)
                    {
                        // Any Id the caller set is replaced, so each insert adds a new document
                        // even for an otherwise identical record. This GUID string is what
                        // RemoverAtualizacao later matches against.
                        pObjAtualizacao.Id = System.Guid.NewGuid().ToString();
                        collection.Insert(pObjAtualizacao);
                        blnRetorno = true;
                    }
                    else
                    {
                        // A null record is rejected with an exception rather than a false result,
                        // so this method either returns true or throws.
                        throw new Exception("A lista de certificados não pode ser nula.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return blnRetorno;
        }

        public List<INFOAtualizacao> ListarAtualizacao()
        {
            List<INFOAtualizacao> lstAtualizacao = null;

            try
            {
                lstAtualizacao = new List<INFOAtualizacao>();

                using (var db = new LiteDatabase(AppDomain.CurrentDomain.BaseDirectory + @"ViDaaSConnect.db"))
                {
                    var collection = db.GetCollection<INFOAtualizacao>("AtualizacaoAutomatica");

                    lstAtualizacao = collection.FindAll().ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return lstAtualizacao;
        }

        public bool RemoverAtualizacao(string pStrIdAtualizacao)
        {
            bool blnRetorno = false;

            try
            {
                using (var db = new LiteDatabase(AppDomain.CurrentDomain.BaseDirectory + @"ViDaaSConnect.db"))
                {
                    // Obtenha a coleção
                    var collection = db.GetCollection<INFOAtualizacao>("AtualizacaoAutomatica");

                    // The match is a substring test, so the first stored Id that contains the
                    // argument is taken. With a full GUID that is the record itself, and only one
                    // document is deleted per call.
                    var objAtualizacao = collection.Find(x => x.Id.Contains(pStrIdAtualizacao)).FirstOrDefault();

                    // Remova o documento com base no Id
                    if (objAtualizacao != null)
                    {
                        blnRetorno = collection.Delete(objAtualizacao.Id);
                    }
                }
                // Stays false when no stored Id contained the argument.
                return blnRetorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool RemoverTodasAtualizacoes()
        {
            bool blnRetorno = false;
            try
            {
                using (var db = new LiteDatabase(AppDomain.CurrentDomain.BaseDirectory + @"ViDaaSConnect.db"))
                {
                    var collection = db.GetCollection<INFOAtualizacao>("AtualizacaoAutomatica");

                    // The documents are read into a list first, so the deletes start only after
                    // the read has finished.
                    var lstAtualizacoes = collection.FindAll().ToList();
                    foreach (var item in lstAtualizacoes)
                    {
                       blnRetorno = collection.Delete(item.Id);
                    }
                    // The result of each Delete is overwritten here, so the method reports true
                    // whenever it finishes, including on an empty collection.
                    blnRetorno = true;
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
