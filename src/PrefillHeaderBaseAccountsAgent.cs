/*
 * For each row of a named DataView, fills empty header columns with full accounts. Each row's
 * FieldEnum is mapped through DataMapper to a column in the first header row, and the column is
 * filled only if it is empty. The value is the full account whose base section equals the row's
 * proposed base account. If no full accounts table is found, the base accounts table is checked
 * instead, and the proposed account is written as is when it exists there.
 */
using System;
using System.Collections;
using System.Data;

using Sage.AOF;
using Sage.Business.AOF;
using Sage.Data.CRE;
using Sage.Business.CRE.FormattingService;
using Sage.CRE.GeneralLedger.Public;

namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// Agent that fills empty header account fields with the full accounts matching the proposed base accounts.
	/// </summary>
	public class PrefillHeaderBaseAccountsAgent : Agent
	{
		
		/// <summary>
		/// Does nothing unless DataMapper, the header table and DataViewName are all set. Only row
		/// 0 of the header is read and written, and a non-empty value is never overwritten.
		/// </summary>
		protected override void OnActivate() 
		{
			DataTable dtHeader = GetHeader();	
			if (DataMapper != null && dtHeader != null && this.DataViewName != null && this.DataViewName.Length > 0)
			{
				DataView dv = (DataView)((WorkingSetV1)workingSet).GetValue(this.DataViewName);

				DataTable dtFullAccounts = GetFullAccounts();
				DataTable dtBaseAccounts = GetBaseAccounts();

				FormattingService.FormattingService fs  = new FormattingService.FormattingService((AccountingConnectionInfo)EntityService.GetDefaultConnection(workingSet));

				for(int i = 0; dv != null && i < dv.Count; i++)
				{
					string sEnum = dv[i]["FieldEnum"].ToString();
					// Checks run in order: the key must be in DataMapper before it is indexed, the
					// mapped column must exist, and its current value must be empty.
					if(DataMapper.Contains(sEnum) && dtHeader.Columns.Contains(DataMapper[sEnum].ToString()) && dtHeader.Rows[0][DataMapper[sEnum].ToString()].ToString().Length == 0)
					{
						string sProposedBaseAccount = dv[i]["Account"].ToString();
						dtHeader.Rows[0][DataMapper[sEnum].ToString()] = AccountValue(fs, dtFullAccounts, dtBaseAccounts, sProposedBaseAccount);
					}
				}
			}
		}

		#region Instance Variables

		/// <summary>
		/// Maps FieldEnum values from the view rows to header column names.
		/// </summary>
		private Hashtable _htDataMapper;
		private string _sDataViewName= "";

		private string _sDataSetName = "";
		private string _sDataTableName = "";
		private string _sGLDataSetName = "";
		private string _sGLFullAccountsDataTableName = "";
		private string _sGLBaseAccountsDataTableName = "";
		
		
		#endregion

		# region Properties
		
		public Hashtable DataMapper
		{
			get{return _htDataMapper;}
			set{_htDataMapper = value;}
		}

		public string DataViewName
		{
			get{return _sDataViewName;}
			set{_sDataViewName = value;}
		}

		public string DataSetName
		{
			get{return _sDataSetName;}
			set{_sDataSetName = value;}
		}

		public string DataTableName
		{
			get{return _sDataTableName;}
			set{_sDataTableName = value;}
		}

		public string GLDataSetName
		{
			get{return _sGLDataSetName;}
			set{_sGLDataSetName = value;}
		}

		public string GLFullAccountsDataTableName
		{
			get{return _sGLFullAccountsDataTableName;}
			set{_sGLFullAccountsDataTableName = value;}
		}

		public string GLBaseAccountsDataTableName
		{
			get{return _sGLBaseAccountsDataTableName;}
			set{_sGLBaseAccountsDataTableName = value;}
		}

		#endregion

		private DataTable GetHeader()
		{
			return GetTable(this.DataSetName,this.DataTableName);
		}

		private DataTable GetFullAccounts()
		{
			return GetTable(this.GLDataSetName, this.GLFullAccountsDataTableName);			
		}
		
		private DataTable GetBaseAccounts()
		{
			return GetTable(this.GLDataSetName, this.GLBaseAccountsDataTableName);			
		}
		
		/// <summary>
		/// Returns null when the table name is empty. Otherwise it looks first in the named data
		/// set in the working set, then for a working set entry named after the table itself.
		/// </summary>
		private DataTable GetTable(string sDataSetName, string sDataTableName)
		{
			DataTable dt = null;
			if (sDataTableName == null || sDataTableName.Length == 0) return dt;

			DataSet ds = null;
			if (sDataSetName != null && sDataSetName.Length > 0 && ((WorkingSetV1)workingSet).Contains(sDataSetName))
			{
				ds = (DataSet)((WorkingSetV1)workingSet).GetValue(sDataSetName);
			}
			if (ds != null && ds.Tables.Contains(sDataTableName))
			{
				dt = ds.Tables[sDataTableName];
			}
			if (dt == null && ((WorkingSetV1)workingSet).Contains(sDataTableName))
			{
				dt = (DataTable)((WorkingSetV1)workingSet).GetValue(sDataTableName);
			}
			return dt;
		}
		
		/// <summary>
		/// Scans full accounts in row order and returns the first AACCT whose base section, from
		/// GetSection, equals the proposed base account. This makes one GetSection call per row
		/// until a match.
		/// </summary>
		private static string AccountValue(FormattingService.FormattingService fs,DataTable dtFullAccounts,DataTable dtBaseAccounts, string sProposedBaseAccount)
		{
			if(dtFullAccounts != null)
			{
				foreach(DataRow dr in dtFullAccounts.Rows)
				{
					string sCandidate = dr["AACCT"].ToString();
					if(sProposedBaseAccount.Equals(fs.GetSection("GLM_MASTER_ACCOUNT", "AACCT", GLServiceConstants.AccountBaseCustomSectionCode, sCandidate)))					
					{
						return sCandidate;
					}
				}
			}
			else if(dtBaseAccounts != null)
			{
				// This is the fallback mechanism in the rare case we don't have full accounts
				DataRow[] rows = dtBaseAccounts.Select("BSBASE='" + sProposedBaseAccount.Replace("'", "''") + "'");
				// BSBASE is matched with single quotes doubled, so a proposed value of 1'0 is
				// filtered as '1''0'.
				if(rows.Length > 0)
				{
					return sProposedBaseAccount;
				}
			}
			// An empty result keeps the header column empty, so a later activation checks it
			// again.
			return "";
		}
	}
}
