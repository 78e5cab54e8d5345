/*
 * Thin wrapper over one sqlite-net connection to the database file at App.RUTA_DB, exposing
 * insert, update, delete and query methods for the user, configuration, guide and evidence tables.
 * Each instance opens its own connection and makes sure the four tables exist. Callers therefore
 * create one instance per unit of work inside a using block and let Dispose close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;

namespace RenraLix
{
    //Almacena info de las tablas con PK en sqlite
    public class connDB : IDisposable
    {
        /// <summary>
        /// Owned by this instance and closed only by Dispose.
        /// </summary>
        private SQLiteConnection connection;

        public connDB()
        {
            // The true argument tells sqlite-net to store DateTime values as ticks. Every
            // connection to the file must use the same setting, or stored dates are read back
            // wrongly.
            connection = new SQLiteConnection(App.RUTA_DB, true);

            // CreateTable only creates missing tables and adds missing columns, so running it on
            // every construction keeps the schema in step with the classes without losing rows.
            connection.CreateTable<Usuario_Class>();
            connection.CreateTable<Configuracion_Class>();
            connection.CreateTable<Guia_Class>();
            connection.CreateTable<Evidencia_Class>();
        }

        #region Usuario

        public void InsertUsuario(Usuario_Class Usuario)
        {
            connection.Insert(Usuario);
        }
        /// <summary>
        /// Update and Delete find the row by the class's primary key, so the object must carry the
        /// key of an existing row.
        /// </summary>
        public void UpdateUsuario(Usuario_Class Usuario)
        {
            connection.Update(Usuario);
        }

        public void DeleteUsuario(Usuario_Class Usuario)
        {
            connection.Delete(Usuario);
        }

        public Usuario_Class GetUsuario(string IDUsuario)
        {
            // Returns null when no user has that ID.
            return connection.Table<Usuario_Class>().FirstOrDefault(c => c.IDUsuario == IDUsuario);
        }
        /// <summary>
        /// Other code treats the first row returned here as the current user.
        /// </summary>
        public List<Usuario_Class> GetUsuarios()
        {
            return connection.Table<Usuario_Class>().ToList();
        }
        public void DeleteUsuarios()
        {
            connection.DeleteAll<Usuario_Class>();
        }
        #endregion Usuario

        #region Configuracion

        public void InsertConfiguracion(Configuracion_Class config)
        {
            connection.Insert(config);
        }
        public void UpdateConfiguracion(Configuracion_Class config)
        {
            connection.Update(config);
        }

        public void DeleteConfiguracion(Configuracion_Class config)
        {
            connection.Delete(config);
        }

        public Configuracion_Class GetConfiguracion(string IDUsuario)
        {
            return connection.Table<Configuracion_Class>().FirstOrDefault(c => c.IDUsuario == IDUsuario);
        }
        /// <summary>
        /// Every RestService call reads the first row returned here to get its base URL.
        /// </summary>
        public List<Configuracion_Class> GetConfiguraciones()
        {
            return connection.Table<Configuracion_Class>().ToList();
        }
        public void DeleteConfiguraciones()
        {
            connection.DeleteAll<Configuracion_Class>();
        }

        #endregion Configuracion

        #region Guia

        public void InsertGuia(Guia_Class guia)
        {
            connection.Insert(guia);
        }
        /// <summary>
        /// Returns the number of rows changed, which is 0 when no guide has the given key.
        /// </summary>
        public int UpdateGuia(Guia_Class guia)
        {
            return connection.Update(guia);
        }

        public void DeleteGuia(Guia_Class guia)
        {
            connection.Delete(guia);
        }

        public Guia_Class GetGuia(string guia)
        {
            return connection.Table<Guia_Class>().FirstOrDefault(c => c.Guia == guia);
        }
        public List<Guia_Class> GetGuias()
        {
            return connection.Table<Guia_Class>().ToList();
        }
        public void DeleteGuias()
        {
            connection.DeleteAll<Guia_Class>();
        }

        #endregion Guia

        #region Evidencia

        public int InsertEvidencia(Evidencia_Class Evidencia)
        {
            // Returns sqlite-net's count of inserted rows, not the new ID.
            return connection.Insert(Evidencia);
        }
        public void UpdateEvidencia(Evidencia_Class Evidencia)
        {
            connection.Update(Evidencia);
        }
        public void DeleteEvidencia(Evidencia_Class Evidencia)
        {
            connection.Delete(Evidencia);
        }
        public Evidencia_Class GetEvidencia(long IDEvidencia)
        {
            return connection.Table<Evidencia_Class>().FirstOrDefault(c => c.IDEvidencia == IDEvidencia);
        }
        public List<Evidencia_Class> GetEvidencias()
        {
            return connection.Table<Evidencia_Class>().ToList();
        }
        public List<Evidencia_Class> GetEvidenciasByGuia(string _guia)
        {
            return connection.Table<Evidencia_Class>().Where(c => c.Guia == _guia).ToList();
        }
        public List<Evidencia_Class> GetEvidenciasByGuiaCierre(string _guia)
        {
            // Returns the pending evidence for one guide, meaning rows still at Sync 0.
            return connection.Table<Evidencia_Class>().Where(c => c.Guia == _guia && c.Sync == 0).ToList();
        }

        public List<Evidencia_Class> GetEvidenciasPorEnviar()
        {
            // Sync 0 marks evidence not yet accepted by the server; MarcaEvidenciaEnviada sets it
            // to 1.
            return connection.Table<Evidencia_Class>().Where(c => c.Sync == 0).ToList();
        }
        public void DeleteEvidencias()
        {
            connection.DeleteAll<Evidencia_Class>();
        }

        #endregion Evidencia

        /// <summary>
        /// Closes the connection; the instance can't be used afterward.
        /// </summary>
        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
