/*
 * PCS variant of the Emis connector. Both constructors pass the Pcs system type to the base class;
 * they differ in exception mode and in setup.
 */
using System;
using System.ServiceModel;
using System.Web;
using System.Xml.Serialization;
using ExtractCore.Utility;
using System.Net.Security;
using System.Runtime.Serialization.Formatters.Binary;
using Extract.Utility;
using WebWrapper;
using ExtractCore;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using QuasaVo;
using Extract.Patient;
using ExtractCore.Patient;
using ExtractCore.Clinical;
using Extract.Patient.Microtest;
using Extract.Practice;
using Extract.Practice.Microtest;


// to link to GP systems
namespace Extract
{
	namespace Clinical
	{
		public class PCS : Emis
		{
			public PCS(string cdb, string apiKey, string server)
				: base(cdb, apiKey, server, EmisSystemType.Pcs, ExceptionType.FAULT)
			{
				// Adds the EMIS prefix to the database name unless it is already there, so 123
				// becomes EMIS123.
				if (!cdb.StartsWith("EMIS"))
				{
					_database = "EMIS" + cdb;
				}
				else _database = cdb;

				if (_systemType == EmisSystemType.Pcs)
				{
					// Creates and initializes the QuasaVo API; if Init returns false, construction
					// fails with EmisNoApiException.
					_pcsApi = new QuasaVo.QuasaVo();
					if (!_pcsApi.Init())
						throw new EmisNoApiException("Failed to initialize API (PCS)");
				}
			}

			/// <summary>
			/// Selects PASSTHROUGH instead of FAULT, keeps the database name as given and does not
			/// initialize the API here.
			/// </summary>
			public PCS(string server, string username, string password, string database, string apiKey)
				: base(server, username, password, apiKey, EmisSystemType.Pcs, ExceptionType.PASSTHROUGH)
			{
				_database = database;
			}
		}
	}
}
