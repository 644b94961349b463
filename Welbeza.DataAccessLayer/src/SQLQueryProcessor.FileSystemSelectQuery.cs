/*
 * Builds the UNION branches of a SQL SELECT that lists an object's own row, its binders and its
 * files for one hierarchy object, and appends them to the caller's query text. The method first
 * writes the object's row, using columns copied from its predecessor objects. It then reuses that
 * column prefix for binder rows, binder-with-file rows and file rows, and fills each with the
 * shared binder, association and file field maps. Each branch is padded with NULLs toward the
 * total field count held by the shared search object, and sort-partition values may fill the
 * trailing columns. A helper error ends the build early and is returned as an OMError, and any
 * exception becomes an unexpected-error OMError.
 */
namespace Welbeza.DataAccessLayer
{
	// Requires using
	using System.Text;
	using System;
	using System.Collections;
	using Welbeza;
	using System.Collections.Generic;
	/// <Summary>
	/// This class will form the query base upon the NSearchCommon and send back the resultset to NSearch
	/// </Summary>
	public partial class SQLQueryProcessor : QueryProcessor
	{
		/// <summary>
		/// Appends to REandRFSelectQuery one SELECT for the object's own row, then two SELECTs per
		/// BINDER custom field and one per FILE custom field. Each SELECT is led by UNION, so the
		/// builder must already hold a query for them to follow. The parameter is ref because the
		/// method replaces it with AddNullstoQuery's result, and the caller must use whatever
		/// instance is left in it. Returns null when every step succeeded; otherwise it returns the
		/// helper's OMError or the catch block's OMError, and the builder may then hold a partial
		/// query.
		/// </summary>
		private OMError FormFileSystemSelectQuery(HierarchyObject HierarchyObj,ref System.Text.StringBuilder REandRFSelectQuery)
		{
			// retVal is what the method returns. returnValue receives each helper's result and is
			// copied into retVal either when it is non-null (early exit) or at the end.
			OMError retVal = null;
			OMError returnValue = null;
			long parentObjectTypeID = 0;
			int i = 0;
			// Counts the columns written so far in the SELECT being built. Every NULL padding
			// amount is derived from it, and the binder and file sections reuse it as a running
			// counter.
			int lastActualValidColumn = 0;
			int padColumnCount =0;
			int baseColumnCount = 0;
			int Firstpendingbinder = 0;
			int Filecolumn = 0;
			int FileendPosition = 0;
			int itr = 0;
			SortPartition HierarchyObjSP = null;
			SortPartition ParentSP = null;
			// The four builders share one column prefix: REandRFSelectQuery for the object row,
			// binderSelect for binder rows, BinderandFileSelect_New for binder-with-file rows, and
			// fileSelect for file rows. binderSelect_New, BinderandFileSelect1 and fileSelect_New
			// later hold copies of that prefix, used to reset the builders before each custom
			// field.
			StringBuilder binderSelect = null;
			StringBuilder binderSelect_New = null;
			StringBuilder BinderandFileSelect = null;
			StringBuilder BinderandFileSelect_New = null;
			StringBuilder BinderandFileSelect1 = null;
			StringBuilder fileSelect = null;
			StringBuilder fileSelect_New = null;
			StringBuilder JoinQuery_Temp = null;
			StringBuilder JoinQuery_Main = null;
			System.Collections.Generic.List<SortPartitionNamedValue> sVal = null;
			HierarchyObject ObjectPredecessor = null;
			HierarchyObject ObjectinHier = null;
			bool boolbinder = false;
			bool boolfile = false;
			string binderFieldName = null;
			string tableVarAlias = null;
			string tableVarAliasTemp = null;
			string fileFieldName = null;
			StringBuilder BinderandFileSelect2 = null;
			StringBuilder fileSortSelect = null;
			bool boolbinderrun = false;
			int lastPredecessorColumn = 0;
			int fieldsCountinPreQ = 0;
			int BinderStartPosition = 0;
			int fieldsCountinContQ = 0;
			int Rescolumn = 0;
			int binderItr = 0;
			int itrColumn = 0;
			ArrayList arr = null;
			string predTableAlias = null;
			// Maps upper-cased table names to numbers for the alias helper. It is seeded with the
			// parent's table name and cleared before a normal return.
			System.Collections.Generic.Dictionary<string, int> predTableNamesForAlias = null;
			try
			{
				// Picks the sort partition whose node ID equals the object's tag ID. If none
				// matches, HierarchyObjSP stays null, the first access to it throws, and the catch
				// turns that into an unexpected-error OMError.
				foreach (SortPartition ST in m_NSearchCommonObj.SortPartitionList)
				{
					if (ST.m_NodeID == HierarchyObj.m_TagID)
					{
						HierarchyObjSP = ST;
						break;
					}
				}

				binderSelect = new StringBuilder();
				BinderandFileSelect_New = new StringBuilder();
				fileSelect = new StringBuilder();
				JoinQuery_Temp = new StringBuilder();
				JoinQuery_Main = new StringBuilder();

				// Scans the custom fields once to decide which SELECT shapes are needed. itrColumn
				// ends as the number of BINDER fields and is later passed as the index when file
				// sort values are prepared. The type is upper-cased, so "binder" matches too.
				foreach (FieldCollection fc in HierarchyObj.CustomFieldCollectionList)
				{
					if (fc.m_FieldDataType.ToUpper() == "BINDER")
					{
						itrColumn++;
						boolbinder = true;
					}
					if (fc.m_FieldDataType.ToUpper() == "FILE")
					{
						boolfile = true;
					}
				}
				// Every branch starts with UNION, and SQL requires all branches, including the
				// query already in the builder, to return the same number of columns. That is why
				// the code below pads each branch with NULLs up to m_TotalNumberOfFields.
				REandRFSelectQuery.Append(" UNION");
				binderSelect.Append(" UNION");
				BinderandFileSelect_New.Append(" UNION");
				fileSelect.Append(" UNION");
				// The parent is the hierarchy entry whose tag ID equals this object's parent ID,
				// and its ActualTagID becomes the PARENT value of the object row. If no entry
				// matches, ObjectPredecessor stays null and the alias lines below throw into the
				// catch.
				foreach (HierarchyObject Hobj in m_NSearchCommonObj.HierarchyObjectList)
				{
					if (Hobj.m_TagID == HierarchyObj.m_ParentID)
					{
						parentObjectTypeID = Hobj.m_ActualTagID;
						ObjectPredecessor = Hobj;
						break;
					}
				}
				// Chooses TAG and PARENT numbers so the rows nest. With ActualTagID 10 and parent
				// 7, the object row is 9 under 7, binder rows are 10 under 9, and binder-with-file
				// rows are 11 under 10. Every shape then adds two NULLs, giving four columns
				// before the predecessor data.
				if (boolbinder == true && boolfile == false)
				{
					REandRFSelectQuery.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT" , HierarchyObj.m_ActualTagID - 1, parentObjectTypeID);
					binderSelect.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT" , HierarchyObj.m_ActualTagID, HierarchyObj.m_ActualTagID - 1);
					BinderandFileSelect_New.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT", HierarchyObj.m_ActualTagID + 1, HierarchyObj.m_ActualTagID);
					REandRFSelectQuery.Append(", NULL, NULL");
					binderSelect.Append(", NULL, NULL");
					BinderandFileSelect_New.Append(", NULL, NULL");
				}

				// With only FILE fields, file rows take the tag that binder rows would otherwise
				// use. With ActualTagID 10 and parent 7, the object row is 9 under 7 and file rows
				// are 10 under 9.
				if (boolbinder == false)
				{
					if (boolfile == true)
					{
						REandRFSelectQuery.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT ", HierarchyObj.m_ActualTagID - 1, parentObjectTypeID);
						REandRFSelectQuery.Append(", NULL, NULL");
						fileSelect.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT ", HierarchyObj.m_ActualTagID, HierarchyObj.m_ActualTagID - 1);
						fileSelect.Append(", NULL, NULL");
					}
				}

				// With both kinds, file rows hang directly under the object row with tag
				// ActualTagID + 2. For ActualTagID 10 that gives 12 under 9, beside binder rows at
				// 10 and binder-with-file rows at 11.
				if (boolbinder == true)
				{
					if (boolfile == true)
					{
					REandRFSelectQuery.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT" , HierarchyObj.m_ActualTagID - 1, parentObjectTypeID);
					binderSelect.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT" , HierarchyObj.m_ActualTagID, HierarchyObj.m_ActualTagID - 1);
					BinderandFileSelect_New.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT",  HierarchyObj.m_ActualTagID + 1, HierarchyObj.m_ActualTagID);
					fileSelect.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT", HierarchyObj.m_ActualTagID + 2, HierarchyObj.m_ActualTagID - 1);
					REandRFSelectQuery.Append(", NULL, NULL");
					binderSelect.Append(", NULL, NULL");
					BinderandFileSelect_New.Append(", NULL, NULL");
					fileSelect.Append(", NULL, NULL");
					}
				}
				// The dictionary is created only when there are predecessors. The alias helper is
				// called only inside the loop over that same list, so it never receives a null
				// dictionary.
				if (HierarchyObjSP.PredecessorList.Count > 0)
				{
					predTableNamesForAlias = new Dictionary<string, int>(HierarchyObjSP.PredecessorList.Count);
					predTableNamesForAlias.Add(ObjectPredecessor.m_TableName.ToUpper(), 0);
				}
				 
				// tableVarAlias names the table variable, built from the parent's trimmed
				// m_EveryOneUserTableName. tableVarAliasTemp names the parent's real table. Both
				// end in "_ALIAS", so they differ only by their base names.
				tableVarAlias = ObjectPredecessor.m_EveryOneUserTableName.Trim() + "_ALIAS";
				tableVarAliasTemp = ObjectPredecessor.m_TableName + "_ALIAS";

				// Walks the predecessors in list order and writes identical columns to all four
				// builders, which keeps their prefixes aligned. A predecessor with no fields
				// writes nothing but still advances i, so the first-predecessor branch runs only
				// if the list's very first entry has fields.
				foreach (Predecessor objPred in HierarchyObjSP.PredecessorList)
				{
					// Both values are reset for each predecessor so counts and aliases from the
					// previous one cannot leak into this one.
					fieldsCountinContQ = 0;
					predTableAlias = null;
					if (objPred.m_NumberofFields > 0)
					{
						// For the first predecessor, the linking column is the table variable's
						// FILTEREDOBJID, placed right after the four leading columns.
						if (i == 0)
						{
							REandRFSelectQuery.AppendFormat(", {0}.{1} ", tableVarAlias, "FILTEREDOBJID");
							binderSelect.AppendFormat(", {0}.{1} ", tableVarAlias, "FILTEREDOBJID");
							BinderandFileSelect_New.AppendFormat(", {0}.{1} ", tableVarAlias, "FILTEREDOBJID");
							fileSelect.AppendFormat(", {0}.{1} ", tableVarAlias, "FILTEREDOBJID");
							if (objPred.m_NumberofFields > 0)
							{
								// Looks up the hierarchy object for the predecessor ID. A non-null
								// OMError ends the build and is returned unchanged.
								returnValue = GetHierarchyObjectfromList(objPred.m_PredecessorID, ref ObjectinHier);
								if (returnValue != null)
								{
									retVal = returnValue;
									goto RETURN_POINT;
								}
								// When the predecessor is the parent itself, its alias equals
								// tableVarAliasTemp, which the FROM clause below declares. Any
								// other predecessor gets its alias from the helper, which is given
								// the shared dictionary seeded with the parent's table name.
								if (ObjectPredecessor.m_ActualTagID != ObjectinHier.m_ActualTagID)
								{
									predTableAlias = PrepareAliasForFileSystemSelectQuery(ObjectinHier.m_TableName, ref predTableNamesForAlias);
								}
								else
								{
									predTableAlias = ObjectinHier.m_TableName + "_ALIAS";
								}
								fieldsCountinPreQ = 0;
								// Primary-key fields produce no column at all. Other fields
								// produce a value when sorting was requested on them and a NULL
								// placeholder otherwise, so each keeps its position in the column
								// list.
								foreach (FieldCollection fc in ObjectinHier.FieldCollectionList)
								{
									if (fc.m_IsPrimaryKey == false && fc.m_IsSortRequested == true)
									{
										fieldsCountinPreQ++;
										switch (fc.m_FieldDataType.ToUpper())
										{
											// Builds tagged text from a datetime:
											// "<YEAR>yyyy</YEAR><MONTH>mm</MONTH><DAY>dd</DAY><HOUR>hh</HOUR><MINUTE>mi</MINUTE><SECOND>ss</SECOND>".
											// Style 101 gives mm/dd/yyyy, so characters 1-2 and
											// 4-5 are month and day. Style 121 gives yyyy-mm-dd
											// hh:mi:ss.mmm, so characters 12, 15 and 18 start
											// hour, minute and second. A NULL date makes the whole
											// concatenation NULL, which ISNULL turns into an empty
											// string. Doubled quotes are the T-SQL escape for a
											// quote inside a string literal, so this text parses
											// only inside an enclosing quoted SQL string.
											case "DATETIME":
												binderSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);

												REandRFSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2)  + ''</DAY>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);

												BinderandFileSelect_New.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2)  + ''</DAY>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);

												fileSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2)  + ''</DAY>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);
												break;
											// Currency amounts and floats are both cast to
											// DECIMAL(30,4), which keeps four decimal places.
											case "CURRENCY_A":
												binderSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												break;
											case "FLOAT":
												binderSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												break;
											// Integer and bigint columns are copied unchanged. Any
											// other type falls to the default case, where NULL
											// becomes an empty string.
											case "INTEGER":
											case "BIGINT"	:
												binderSelect.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												break;
											default:
												binderSelect.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												break;
										}
									}
									else if (fc.m_IsPrimaryKey == false)
									{
										REandRFSelectQuery.AppendFormat(", NULL");
										binderSelect.AppendFormat(", NULL");
										BinderandFileSelect_New.AppendFormat(", NULL");
										fileSelect.AppendFormat(", NULL");
									}
								}
								// A join to the predecessor's table is added only if at least one
								// of its columns was read; otherwise only NULLs were written. The
								// join links the predecessor's key to the table variable's
								// FILTEREDOBJID.
								if (fieldsCountinPreQ > 0)
								{
									JoinQuery_Temp.AppendFormat(" INNER JOIN {0} {1} ON {1}.{2} = {3}_ALIAS.FILTEREDOBJID ", ObjectinHier.m_TableName, predTableAlias, ObjectinHier.m_PrimaryKeyName, ObjectPredecessor.m_EveryOneUserTableName.Trim());
								}
								// Sets the mark that later predecessors are compared with: four
								// plus the field count, so 3 fields give 7.
								lastPredecessorColumn = 4 + objPred.m_NumberofFields;
							}
							// lastActualValidColumn is set by each predecessor that has fields, so
							// after the loop it reflects the last predecessor that had fields.
							lastActualValidColumn = objPred.m_StartColumnNumber + (objPred.m_NumberofFields -1);
						}
						else
						{
							// Later predecessors sit at their own m_StartColumnNumber, so the gap
							// after the previous one is filled with NULLs first. With a mark of 7
							// and a start of 10, 10 - 1 - 7 = 2 NULLs are added, and the
							// relationship column lands at 10.
							if (lastPredecessorColumn < objPred.m_StartColumnNumber)
							{
								binderSelect = AddNullstoQuery((objPred.m_StartColumnNumber - 1 - lastPredecessorColumn), binderSelect);
								REandRFSelectQuery = AddNullstoQuery((objPred.m_StartColumnNumber - 1 - lastPredecessorColumn), REandRFSelectQuery);
								BinderandFileSelect_New = AddNullstoQuery((objPred.m_StartColumnNumber - 1 - lastPredecessorColumn), BinderandFileSelect_New);
								fileSelect = AddNullstoQuery((objPred.m_StartColumnNumber - 1 - lastPredecessorColumn), fileSelect);
							}
							// The linking column is the table-variable column named by the
							// relationship name followed by the related object level, so a name
							// OWNER with level 2 reads OWNER2.
							REandRFSelectQuery.AppendFormat(", {0}.{1}", tableVarAlias, (objPred.m_RelationshipName + objPred.m_RelatedObjectLevel.ToString()));
							binderSelect.AppendFormat(", {0}.{1}", tableVarAlias, (objPred.m_RelationshipName + objPred.m_RelatedObjectLevel.ToString()));
							BinderandFileSelect_New.AppendFormat(", {0}.{1}", tableVarAlias, (objPred.m_RelationshipName + objPred.m_RelatedObjectLevel.ToString()));
							fileSelect.AppendFormat(", {0}.{1}", tableVarAlias, (objPred.m_RelationshipName + objPred.m_RelatedObjectLevel.ToString()));
							if (objPred.m_NumberofFields > 0)
							{
								// Same lookup and alias choice as for the first predecessor; a
								// helper error ends the build.
								returnValue = GetHierarchyObjectfromList(objPred.m_PredecessorID, ref ObjectinHier);
								if (returnValue != null)
								{
									retVal = returnValue;
									goto RETURN_POINT;
								}
								if (ObjectPredecessor.m_ActualTagID != ObjectinHier.m_ActualTagID)
								{
									predTableAlias = PrepareAliasForFileSystemSelectQuery(ObjectinHier.m_TableName, ref predTableNamesForAlias);
								}
								else
								{
									predTableAlias = ObjectinHier.m_TableName + "_ALIAS";
								}
								fieldsCountinPreQ = 0;
								foreach (FieldCollection fc in ObjectinHier.FieldCollectionList)
								{
									if (fc.m_IsPrimaryKey == false && fc.m_IsSortRequested == true)
									{
										fieldsCountinPreQ++;
										switch (fc.m_FieldDataType.ToUpper())
										{
											case "DATETIME":
												binderSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												binderSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);

												REandRFSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);

												BinderandFileSelect_New.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);

												fileSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2)  + ''</MONTH>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", predTableAlias, fc.m_FieldName);
												break;
											case "CURRENCY_A":
												binderSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												break;
											case "FLOAT":
												binderSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", predTableAlias, fc.m_FieldName);
												break;
											case "INTEGER":
											case "BIGINT"	:
												binderSelect.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", {0}.{1}", predTableAlias, fc.m_FieldName);
												break;
											default:
												binderSelect.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												REandRFSelectQuery.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												BinderandFileSelect_New.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												fileSelect.AppendFormat(", ISNULL({0}.{1},'''')", predTableAlias, fc.m_FieldName);
												break;
										}
									}
									else if (fc.m_IsPrimaryKey == false)
									{
										// Unlike the first branch, placeholders are counted here,
										// so the columns written can be compared with the
										// predecessor's declared m_NumberofFields.
										fieldsCountinContQ++;
										REandRFSelectQuery.AppendFormat(", NULL");
										binderSelect.AppendFormat(", NULL");
										BinderandFileSelect_New.AppendFormat(", NULL");
										fileSelect.AppendFormat(", NULL");
									}
								}
								// If the object supplied fewer columns than the predecessor
								// declares, the rest become NULLs. With 5 declared, 2 sorted and 1
								// placeholder, two NULLs are added.
								if (fieldsCountinContQ + fieldsCountinPreQ < objPred.m_NumberofFields)
								{
									binderSelect = AddNullstoQuery(objPred.m_NumberofFields - fieldsCountinContQ - fieldsCountinPreQ, binderSelect);
									REandRFSelectQuery = AddNullstoQuery(objPred.m_NumberofFields - fieldsCountinContQ - fieldsCountinPreQ, REandRFSelectQuery);
									BinderandFileSelect_New = AddNullstoQuery(objPred.m_NumberofFields - fieldsCountinContQ - fieldsCountinPreQ, BinderandFileSelect_New);
									fileSelect = AddNullstoQuery(objPred.m_NumberofFields - fieldsCountinContQ - fieldsCountinPreQ, fileSelect);
								}
								// This join picks the table-variable column from the object's own
								// relationship name and level, and uses the alias chosen above.
								if (fieldsCountinPreQ > 0)
								{
									JoinQuery_Temp.AppendFormat(" INNER JOIN {0} {5} ON {5}.{1} = {2}_ALIAS.{3}{4} ", ObjectinHier.m_TableName, ObjectinHier.m_PrimaryKeyName, ObjectPredecessor.m_EveryOneUserTableName.Trim(), ObjectinHier.m_RelationshipName, ObjectinHier.m_RelatedObjectLevel, predTableAlias);
								}
							}
							// Both marks move to the start column plus the field count, so start
							// 10 with 5 fields gives 15.
							lastPredecessorColumn = objPred.m_StartColumnNumber + objPred.m_NumberofFields;
							lastActualValidColumn = objPred.m_StartColumnNumber + objPred.m_NumberofFields;
						}
					}
					i++;
				}

				// Pads the object row and the three templates up to the sort partition's start
				// column, so every shape built later starts from the same column count. With 15
				// columns written and a start of 18, three NULLs are added.
				if (lastActualValidColumn < HierarchyObjSP.m_StartColumnNumber)
				{
					padColumnCount = 0;
					padColumnCount = HierarchyObjSP.m_StartColumnNumber - lastActualValidColumn;
					lastActualValidColumn = lastActualValidColumn + padColumnCount;
					REandRFSelectQuery = AddNullstoQuery(padColumnCount, REandRFSelectQuery);
					binderSelect = AddNullstoQuery(padColumnCount, binderSelect);
					BinderandFileSelect_New = AddNullstoQuery(padColumnCount, BinderandFileSelect_New);
					fileSelect = AddNullstoQuery(padColumnCount, fileSelect);
				}

				// Sort-partition values are fetched only when this partition's column name appears
				// among the values of m_SortPartitionColumnsList. The parent partition is the one
				// whose node ID equals this partition's parent ID; it stays null if none matches
				// and is passed on as is.
				if (m_NSearchCommonObj.m_SortPartitionColumnsList.ContainsValue(HierarchyObjSP.m_SortPartitionColumnName))
				{
					foreach (SortPartition ST in m_NSearchCommonObj.SortPartitionList)
					{
						if (ST.m_NodeID == HierarchyObjSP.m_ParentID)
						{
							ParentSP = ST;
							break;
						}
					}
					sVal = null;
					sVal = new System.Collections.Generic.List<SortPartitionNamedValue>();
					// Fills sVal with the partition's values, and an error ends the build. If
					// values came back, they are ordered by the sort columns into arr, and
					// Rescolumn receives the index of the value treated specially below.
					returnValue = GetSortPartitionValues(HierarchyObjSP.m_SortPartitionID, HierarchyObjSP.m_SortPartitionColumnName, ParentSP, ref sVal);
					if (returnValue != null)
					{
						retVal = returnValue;
						goto RETURN_POINT;
					}
					if (sVal.Count > 0)
					{
						arr = new ArrayList();
						returnValue = GetSortValuesSortedonSortColumns(ref sVal, ref arr, ref Rescolumn);
						if (returnValue != null)
						{
							retVal = returnValue;
							goto RETURN_POINT;
						}
					}
				}

				// Finishes the object row when fewer than m_TotalNumberOfFields columns have been
				// written. With sort values, NULLs fill up to the total minus the number of
				// partition columns, and the ordered values take the tail. Without sort values,
				// NULLs fill up to the total. In both cases the first NULL padding is skipped when
				// no column has been counted yet.
				if (lastActualValidColumn < m_NSearchCommonObj.m_TotalNumberOfFields) 
				{
					padColumnCount = 0;
					if (sVal != null && sVal.Count > 0)
					{
						// BinderandFileSelect collects the same sort values in unchanged form.
						// File rows of objects without binder fields append it after their own
						// padding.
						BinderandFileSelect = new StringBuilder();
						padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - lastActualValidColumn;

						if (lastActualValidColumn > 0)
						{
							REandRFSelectQuery = AddNullstoQuery(padColumnCount, REandRFSelectQuery);
						}
						// Example: a total of 20 with 3 partition columns and 12 columns written
						// gives 5 NULLs. The count becomes 17, and three ordered values bring it
						// to 20, so no trailing NULLs are needed.
						padColumnCount = padColumnCount + lastActualValidColumn;
						if (padColumnCount < m_NSearchCommonObj.m_TotalNumberOfFields)
						{
							itr = 0;
							foreach (string columnNo in arr)
							{
								padColumnCount++;
								// At index Rescolumn, the object row gets the value minus one
								// while BinderandFileSelect keeps the value itself, so "5" becomes
								// 4 for the object row and stays 5 for file rows. Other values are
								// copied to both. Convert.ToInt32 throws on non-numeric text, and
								// the catch reports it.
								if (itr == Rescolumn)
								{
									Firstpendingbinder = Convert.ToInt32(columnNo);
									Firstpendingbinder--;
									REandRFSelectQuery.AppendFormat(", {0}", Firstpendingbinder.ToString());
									Firstpendingbinder ++;
									BinderandFileSelect.AppendFormat(", {0}", Firstpendingbinder.ToString());
								}
								else
								{
									BinderandFileSelect.AppendFormat(", {0}", columnNo);
									REandRFSelectQuery.AppendFormat(", {0}", columnNo);
								}
								itr++;
							}
							// If arr held fewer values than the remaining columns, both builders
							// are filled with NULLs up to the total.
							if (padColumnCount < m_NSearchCommonObj.m_TotalNumberOfFields)
							{
								for (; padColumnCount < m_NSearchCommonObj.m_TotalNumberOfFields; padColumnCount++)
								{
									REandRFSelectQuery.Append(", NULL");
									BinderandFileSelect.Append(", NULL");
								}
							}
						}
					}
					else
					{
						padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - lastActualValidColumn;
						if (lastActualValidColumn > 0)
						{
						    REandRFSelectQuery = AddNullstoQuery(padColumnCount, REandRFSelectQuery);
						}
					}
				}
				// The object row reads from the table variable named after the parent's
				// m_EveryOneUserTableName; the @ prefix marks a T-SQL table variable. That is
				// joined to the parent's real table, matching the parent's key to the table
				// variable's key column.
				REandRFSelectQuery.AppendFormat(" FROM @{0} AS {1} INNER JOIN {2} AS {3}", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_TableName, tableVarAliasTemp);
				REandRFSelectQuery.AppendFormat(" ON {0}.{1} = {2}.{3}", tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName, tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
				// The same parent join is formatted again, and any exact copy of it is removed
				// from the collected predecessor joins, because FROM already contains it. Only a
				// character-for-character match is removed. JoinQuery_Main is then emptied.
				JoinQuery_Main.AppendFormat(" INNER JOIN {0} {1} ON {2}.{3} = {4}.{5}",  ObjectPredecessor.m_TableName, tableVarAliasTemp, tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName , tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
				JoinQuery_Temp.Replace(JoinQuery_Main.ToString(), "");
				JoinQuery_Main.Remove(0, JoinQuery_Main.Length);
				REandRFSelectQuery.AppendFormat(JoinQuery_Temp.ToString());
				// baseColumnCount keeps the column count reached by the shared prefix, before the
				// object-row tail, so each binder and file row can restart counting from it.
				baseColumnCount = lastActualValidColumn;
				if (boolbinder == true)
				{
					if (boolfile == true)
					{
						// Copies the current binderSelect, BinderandFileSelect_New and fileSelect
						// text as templates. Each custom field resets its builder from these, so
						// columns from the previous field do not carry over.
						binderSelect_New = new StringBuilder();
						binderSelect_New.AppendFormat(binderSelect.ToString());
						BinderandFileSelect1 = new StringBuilder();
						BinderandFileSelect1.AppendFormat(BinderandFileSelect_New.ToString());
						fileSelect_New = new StringBuilder();
						fileSelect_New.AppendFormat(fileSelect.ToString());

						binderItr = 0;
						boolbinderrun = false;
						// File rows start at a fixed offset from the prefix: 34 NULLs follow it,
						// and file fields begin at baseColumnCount + 35, which is column 47 when
						// the prefix ends at 12.
						Filecolumn = baseColumnCount;
						FileendPosition = baseColumnCount + 35;
						// Visits the custom fields in order. Each BINDER field adds a binder row
						// and a binder-with-file row, each FILE field adds a file row, and other
						// types add nothing.
						foreach (FieldCollection fc in HierarchyObj.CustomFieldCollectionList)
						{
							if (fc.m_FieldDataType.ToUpper() == "BINDER")
							{
								// Each binder restarts counting at the prefix end. binderItr
								// numbers the binders from 1 and is passed along when their sort
								// values are prepared.
								lastActualValidColumn = Filecolumn;
								binderSelect.Remove(0, binderSelect.Length);
								binderSelect.AppendFormat(binderSelect_New.ToString());
								BinderandFileSelect_New.Remove(0, BinderandFileSelect_New.Length);
								BinderandFileSelect_New.AppendFormat(BinderandFileSelect1.ToString());
								binderFieldName = fc.m_FieldName;
								BinderStartPosition = lastActualValidColumn;
								binderItr++;
								// Adds one column per entry of the shared binder field map, keyed
								// by column name with the type as value. DATETIME gets the tagged
								// date text. CURRENCY joins the key's _C code and _A amount into
								// one tagged value. The key FIELDNAME is read from the schema
								// table ALSC, and anything else comes from the binder table ALFSB.
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_BinderFields)
								{
									lastActualValidColumn++;
									if (de.Value.ToString() == "DATETIME")
									{
										binderSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ALFSB.{0})) + ''</YEAR>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										binderSelect.AppendFormat(",ISNULL(''<CURRENCY>'' + ALFSB.{0} + ''</CURRENCY>'','''')", de.Key.ToString()+"_C");
										binderSelect.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ALFSB.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else if (de.Key.ToString() == "FIELDNAME")
									{
										binderSelect.AppendFormat(", ISNULL(ALSC.{0},'''')", de.Key.ToString());
									}
									else
									{
										binderSelect.AppendFormat(", ISNULL(ALFSB.{0},'''')", de.Key.ToString());
									}

								}
								// With sort values, NULLs reach the total minus the partition
								// columns, and PrepareSortColumnValues supplies the tail for this
								// binder. BinderandFileSelect2 is created once and emptied before
								// each reuse. Without sort values, the row is padded with NULLs to
								// the total.
								if (lastActualValidColumn < m_NSearchCommonObj.m_TotalNumberOfFields)
								{
									padColumnCount = 0;
									if (sVal != null && sVal.Count > 0)
									{
										padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - lastActualValidColumn;
										binderSelect = AddNullstoQuery(padColumnCount, binderSelect);
										if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
										{
											if (BinderandFileSelect2 == null)
											{
												BinderandFileSelect2 = new StringBuilder(50);
											}
											else
											{
												BinderandFileSelect2 = BinderandFileSelect2.Remove(0, BinderandFileSelect2.Length);
											}
											returnValue = PrepareSortColumnValues("BINDER", binderItr, HierarchyObjSP, sVal, ref BinderandFileSelect2);
											if (returnValue != null)
											{
												retVal = returnValue;
												goto RETURN_POINT;
											}
											binderSelect.Append(BinderandFileSelect2);												
										}
									}
									else
									{
										binderSelect = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - lastActualValidColumn, binderSelect);
									}
								}
								// Joins ALFS_BINDER to the table variable on OBJECTID, then to the
								// parent table and the predecessor joins. It keeps only binders
								// whose schema names this field for the parent's object type, with
								// the field name between doubled quotes like the other literals.
								binderSelect.AppendFormat(" FROM ALFS_BINDER AS ALFSB INNER JOIN @{0} AS {1} ON ALFSB.OBJECTID = {1}.{2} INNER JOIN {3} AS {4}", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable, ObjectPredecessor.m_TableName, tableVarAliasTemp);
								binderSelect.AppendFormat(" ON {0}.{1} =  {2}.{3} ", tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable, tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName);
								binderSelect.AppendFormat(JoinQuery_Temp.ToString());
								binderSelect.AppendFormat(" INNER JOIN ALOM_SCHEMA AS ALSC ON ALFSB.SCHEMAID = ALSC.SCHEMAID WHERE ALSC.FIELDNAME = ''{0}'' AND ALSC.OBJECTTYPEID = {1} ", binderFieldName, ObjectPredecessor.m_ObjectTypeID);

								// Becomes its own UNION branch, because binderSelect began with
								// the template's UNION.
								REandRFSelectQuery.AppendFormat(binderSelect.ToString());
								// The binder-with-file row leaves the binder columns empty: one
								// NULL per binder field plus one more. Association and file
								// columns follow.
								BinderandFileSelect_New = AddNullstoQuery(m_NSearchCommonObj.m_BinderFields.Count + 1, BinderandFileSelect_New);
								// Association fields follow the same type rules under the ASSOFB
								// alias, but this map has no FIELDNAME case.
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_AssoFileBinderFields)
								{
									if (de.Value.ToString() == "DATETIME")
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ASSOFB.{0})) + ''</YEAR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ASSOFB.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22),ASSOFB.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22),ASSOFB.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22),ASSOFB.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22),ASSOFB.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										BinderandFileSelect_New.AppendFormat(",ISNULL(''<CURRENCY>'' + ASSOFB.{0} + ''</CURRENCY>'','''')", de.Key.ToString()+"_C");
										BinderandFileSelect_New.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ASSOFB.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(ASSOFB.{0},'''')", de.Key.ToString());
									}
								}
								// File fields follow the same rules under ALFSF, with FIELDNAME
								// again taken from ALSC.
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_FileFields)
								{
									if (de.Value.ToString() == "DATETIME")
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ALFSF.{0})) + ''</YEAR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										BinderandFileSelect_New.AppendFormat(",ISNULL(''<CURRENCY>'' + ALFSF.{0} + ''</CURRENCY>'','''')", de.Key.ToString() + "_C");
										BinderandFileSelect_New.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ALFSF.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else if (de.Key.ToString() == "FIELDNAME")
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(ALSC.{0},'''')", de.Key.ToString());
									}
									else
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(ALFSF.{0},'''')", de.Key.ToString());
									}
								}
								// Moves past every column this row wrote. A start of 12 with 6
								// binder, 2 association and 8 file fields gives 12 + 6 + 1 + 2 + 8
								// = 29, which is then compared with the total to decide the
								// padding.
								BinderStartPosition = BinderStartPosition + m_NSearchCommonObj.m_BinderFields.Count + 1 + m_NSearchCommonObj.m_AssoFileBinderFields.Count + m_NSearchCommonObj.m_FileFields.Count;
								if (BinderStartPosition < m_NSearchCommonObj.m_TotalNumberOfFields)
								{
									padColumnCount = 0;
									if (sVal != null && sVal.Count > 0)
									{
										// Same padding as for the binder row, but the sort values
										// are requested with "BINDERFILE".
										padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - BinderStartPosition;
										BinderandFileSelect_New = AddNullstoQuery(padColumnCount, BinderandFileSelect_New);
										if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
										{
											if (BinderandFileSelect2 == null)
											{
												BinderandFileSelect2 = new StringBuilder(50);
											}
											else
											{
												BinderandFileSelect2 = BinderandFileSelect2.Remove(0, BinderandFileSelect2.Length);
											}
											returnValue = PrepareSortColumnValues("BINDERFILE", binderItr, HierarchyObjSP, sVal, ref BinderandFileSelect2);
											if (returnValue != null)
											{
												retVal = returnValue;
												goto RETURN_POINT;
											}
											BinderandFileSelect_New.Append(BinderandFileSelect2);												
										}
									}
									else
									{
										BinderandFileSelect_New = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - BinderStartPosition, BinderandFileSelect_New);
									}
								}
								// Starts from ALFS_FILE joined to the table variable, then goes
								// through ALFS_ASSOFILEBINDER to the binder that shares the file's
								// schema. It filters on the binder field's name and the parent's
								// object type.
								BinderandFileSelect_New.AppendFormat(" FROM ALFS_FILE AS ALFSF INNER JOIN @{0} AS {1} ON ALFSF.OBJECTID ={1}.{2}", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
								BinderandFileSelect_New.AppendFormat(" INNER JOIN ALFS_ASSOFILEBINDER AS ASSOFB ON ALFSF.FILEID = ASSOFB.FILEID INNER JOIN ALFS_BINDER AS ALFSB ON ASSOFB.BINDERID = ALFSB.BINDERID AND ALFSF.SCHEMAID = ALFSB.SCHEMAID INNER JOIN {0} AS {1} ", ObjectPredecessor.m_TableName, tableVarAliasTemp);
								BinderandFileSelect_New.AppendFormat(" ON {0}.{1} = {2}.{3} ", tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable, tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName);
								BinderandFileSelect_New.AppendFormat(JoinQuery_Temp.ToString());
								BinderandFileSelect_New.AppendFormat(" INNER JOIN ALOM_SCHEMA ALSC ON ALSC.SCHEMAID = ALFSF.SCHEMAID WHERE ALSC.FIELDNAME = ''{0}'' AND ALSC.OBJECTTYPEID = {1}",binderFieldName,ObjectPredecessor.m_ObjectTypeID);

								REandRFSelectQuery.AppendFormat(BinderandFileSelect_New.ToString());

							}
							// A FILE field resets fileSelect from its template and adds 34 NULLs,
							// so its own columns begin at baseColumnCount + 35.
							if (fc.m_FieldDataType.ToUpper() == "FILE")
							{
								lastActualValidColumn = FileendPosition - 1;
								fileSelect.Remove(0, fileSelect.Length);
								fileSelect.AppendFormat(fileSelect_New.ToString());
								fileSelect = AddNullstoQuery(FileendPosition - 1 - Filecolumn, fileSelect);
								if (fc.m_FieldDataType.ToUpper() == "FILE")
								{
									fileFieldName = fc.m_FieldName;
									// The file fields fill the row under the same type rules as in
									// the binder-with-file row, each one advancing the column
									// count.
									foreach (DictionaryEntry de in m_NSearchCommonObj.m_FileFields)
									{
										lastActualValidColumn++;
										if (de.Value.ToString() == "DATETIME")
										{
											fileSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ALFSF.{0})) + ''</YEAR>''", de.Key.ToString());
											fileSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
											fileSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
											fileSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
											fileSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
											fileSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
										}
										else if (de.Value.ToString() == "CURRENCY")
										{
											fileSelect.AppendFormat(",ISNULL(''<CURRENCY>'' + ALFSF.{0} + ''</CURRENCY>'','''')", de.Key.ToString() + "_C");
											fileSelect.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ALFSF.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
										}
										else if (de.Key.ToString() == "FIELDNAME")
										{
											fileSelect.AppendFormat(", ISNULL(ALSC.{0},'''')", de.Key.ToString());
										}
										else
										{
											fileSelect.AppendFormat(", ISNULL(ALFSF.{0},'''')", de.Key.ToString());
										}
									}
									if (lastActualValidColumn < m_NSearchCommonObj.m_TotalNumberOfFields)
									{
										padColumnCount = 0;
										if (sVal != null && sVal.Count > 0)
										{
											padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - lastActualValidColumn;
											fileSelect = AddNullstoQuery(padColumnCount, fileSelect);
											if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
											{
												// File sort values are prepared once, with the
												// BINDER field count as the index, and reused for
												// every later FILE field in this loop.
												if (boolbinderrun == false)
												{
													if (fileSortSelect == null)
													{
														fileSortSelect = new StringBuilder(50);
													}
													else
													{
														fileSortSelect.Remove(0, fileSortSelect.Length);
													}
													returnValue = PrepareSortColumnValues("FILE", itrColumn, HierarchyObjSP, sVal, ref fileSortSelect);
													if (returnValue != null)
													{
														retVal = returnValue;
														goto RETURN_POINT;
													}
													boolbinderrun = true;
												}
												fileSelect.Append(fileSortSelect.ToString());													
											}
										}
										else
										{
											fileSelect = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - lastActualValidColumn, fileSelect);
										}
									}
									// Joins ALFS_FILE to the table variable on OBJECTID and to the
									// parent table, then adds the predecessor joins. It keeps only
									// files whose schema names this field for the parent's object
									// type. fileSelect is emptied once its text has been appended.
									fileSelect.AppendFormat(" FROM ALFS_FILE AS ALFSF INNER JOIN @{0} AS {1} ON ALFSF.OBJECTID = {1}.{2} ", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
									fileSelect.AppendFormat(" INNER JOIN {0} AS {1} ON {1}.{2} = {3}.{4} ",ObjectPredecessor.m_TableName, tableVarAliasTemp , ObjectPredecessor.m_PrimaryKeyName,  tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
									fileSelect.AppendFormat(JoinQuery_Temp.ToString());
									fileSelect.AppendFormat(" INNER JOIN ALOM_SCHEMA ALSC ON \tALSC.SCHEMAID = ALFSF.SCHEMAID WHERE ALSC.FIELDNAME = ''{0}'' AND ALSC.OBJECTTYPEID = {1}",fileFieldName,ObjectPredecessor.m_ObjectTypeID);

									REandRFSelectQuery.AppendFormat(fileSelect.ToString());
									fileSelect.Remove(0, fileSelect.Length);
								}
							}

						}
						// Clearing the flag lets any later pass prepare file sort values afresh.
						boolbinderrun = false;
					}

				}
				// Binder-only objects build the same binder and binder-with-file rows as above,
				// with no file rows. The templates are copied first so each binder can reset from
				// them.
				if (boolbinder == true)
				{
					if (boolfile == false)
					{
						binderSelect_New = new StringBuilder();
						binderSelect_New.AppendFormat(binderSelect.ToString());
						BinderandFileSelect1 = new StringBuilder();
						BinderandFileSelect1.AppendFormat(BinderandFileSelect_New.ToString());
						Filecolumn = baseColumnCount;
						binderItr = 0;
						// Each BINDER custom field produces two branches; other custom fields are
						// skipped.
						foreach (FieldCollection fc in HierarchyObj.CustomFieldCollectionList)
						{
							if (fc.m_FieldDataType.ToUpper() == "BINDER")
							{
								lastActualValidColumn = Filecolumn;
								binderSelect.Remove(0, binderSelect.Length);
								binderSelect.AppendFormat(binderSelect_New.ToString());
								BinderandFileSelect_New.Remove(0, BinderandFileSelect_New.Length);
								BinderandFileSelect_New.AppendFormat(BinderandFileSelect1.ToString());
								binderFieldName = fc.m_FieldName;
								BinderStartPosition = lastActualValidColumn;
								binderItr++;
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_BinderFields)
								{
									lastActualValidColumn++;
									if (de.Value.ToString() == "DATETIME")
									{
										binderSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ALFSB.{0})) + ''</YEAR>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										binderSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSB.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										binderSelect.AppendFormat(",ISNULL(''<CURRENCY>'' + ALFSB.{0} + ''</CURRENCY>'','''')", de.Key.ToString() + "_C");
										binderSelect.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ALFSB.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else if (de.Key.ToString() == "FIELDNAME")
									{
										binderSelect.AppendFormat(", ISNULL(ALSC.{0},'''')", de.Key.ToString());
									}
									else
									{
										binderSelect.AppendFormat(", ISNULL(ALFSB.{0},'''')", de.Key.ToString());
									}
								}

								// Padding here follows the binder row above: sort values use
								// "BINDER" with this binder's number, and NULLs fill the row
								// otherwise.
								if (lastActualValidColumn < m_NSearchCommonObj.m_TotalNumberOfFields)
								{
									padColumnCount = 0;
									if (sVal != null && sVal.Count > 0)
									{
										padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - lastActualValidColumn;
										binderSelect = AddNullstoQuery(padColumnCount, binderSelect);
										if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
										{
											if (BinderandFileSelect2 == null)
											{
												BinderandFileSelect2 = new StringBuilder(50);
											}
											else
											{
												BinderandFileSelect2 = BinderandFileSelect2.Remove(0, BinderandFileSelect2.Length);
											}
											returnValue = PrepareSortColumnValues("BINDER", binderItr, HierarchyObjSP, sVal, ref BinderandFileSelect2);
											if (returnValue != null)
											{
												retVal = returnValue;
												goto RETURN_POINT;
											}
											binderSelect.Append(BinderandFileSelect2);
										}
									}
									else
									{
								        binderSelect = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - lastActualValidColumn, binderSelect);
									}
								}
								// The FROM and schema filter match the binder row above,
								// restricting rows to this binder field and the parent's object
								// type.
								binderSelect.AppendFormat(" FROM ALFS_BINDER AS ALFSB INNER JOIN @{0} AS {1} ON ALFSB.OBJECTID = {1}.{2} INNER JOIN {3} AS {4}", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable, ObjectPredecessor.m_TableName, tableVarAliasTemp);
								binderSelect.AppendFormat(" ON {0}.{1} =  {2}.{3} ", tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable, tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName);
								binderSelect.AppendFormat(JoinQuery_Temp.ToString());
								binderSelect.AppendFormat(" INNER JOIN ALOM_SCHEMA ALSC ON ALSC.SCHEMAID = ALFSB.SCHEMAID WHERE ALSC.FIELDNAME = ''{0}'' AND ALSC.OBJECTTYPEID = {1}", binderFieldName, ObjectPredecessor.m_ObjectTypeID);
								REandRFSelectQuery.AppendFormat(binderSelect.ToString());
								// The binder columns are left empty in the same way, one NULL per
								// binder field plus one.
								BinderandFileSelect_New = AddNullstoQuery(m_NSearchCommonObj.m_BinderFields.Count + 1, BinderandFileSelect_New);
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_AssoFileBinderFields)
								{
									if (de.Value.ToString() == "DATETIME")
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ASSOFB.{0})) + ''</YEAR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ASSOFB.{0},101),1,2)  + ''</MONTH>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ASSOFB.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ASSOFB.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ASSOFB.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ASSOFB.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										BinderandFileSelect_New.AppendFormat(",ISNULL(''<CURRENCY>'' + ASSOFB.{0} + ''</CURRENCY>'','''')", de.Key.ToString() + "_C");
										BinderandFileSelect_New.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ASSOFB.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(ASSOFB.{0},'''')", de.Key.ToString());
									}
								}
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_FileFields)
								{
									if (de.Value.ToString() == "DATETIME")
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ALFSF.{0})) + ''</YEAR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										BinderandFileSelect_New.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										BinderandFileSelect_New.AppendFormat(",ISNULL(''<CURRENCY>'' + ALFSF.{0} + ''</CURRENCY>'','''')", de.Key.ToString() + "_C");
										BinderandFileSelect_New.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ALFSF.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else if (de.Key.ToString() == "FIELDNAME")
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(ALSC.{0},'''')", de.Key.ToString());
									}
									else
									{
										BinderandFileSelect_New.AppendFormat(", ISNULL(ALFSF.{0},'''')", de.Key.ToString());
									}
								}
								// Same column arithmetic as above, e.g. a start of 12 with 6, 2
								// and 8 fields reaches 29.
								BinderStartPosition = BinderStartPosition + m_NSearchCommonObj.m_BinderFields.Count + 1 + m_NSearchCommonObj.m_AssoFileBinderFields.Count + m_NSearchCommonObj.m_FileFields.Count;
								if (BinderStartPosition < m_NSearchCommonObj.m_TotalNumberOfFields)
								{
									padColumnCount = 0;
									if (sVal != null && sVal.Count > 0)
									{
										padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - BinderStartPosition;
										BinderandFileSelect_New = AddNullstoQuery(padColumnCount, BinderandFileSelect_New);
										if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
										{
											if (BinderandFileSelect2 == null)
											{
												BinderandFileSelect2 = new StringBuilder(20);
											}
											else
											{
												BinderandFileSelect2.Remove(0, BinderandFileSelect2.Length);
											}
											returnValue = PrepareSortColumnValues("BINDERFILE", binderItr, HierarchyObjSP, sVal, ref BinderandFileSelect2);
											if (returnValue != null)
											{
												retVal = returnValue;
												goto RETURN_POINT;
											}
											BinderandFileSelect_New.Append(BinderandFileSelect2);
										}
									}
									else
									{
										BinderandFileSelect_New = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - BinderStartPosition, BinderandFileSelect_New);
									}
								}
								BinderandFileSelect_New.AppendFormat(" FROM ALFS_FILE AS ALFSF INNER JOIN @{0} AS {1} ON ALFSF.OBJECTID ={1}.{2}", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
								BinderandFileSelect_New.AppendFormat(" INNER JOIN ALFS_ASSOFILEBINDER AS ASSOFB ON ALFSF.FILEID = ASSOFB.FILEID INNER JOIN ALFS_BINDER AS ALFSB ON ASSOFB.BINDERID = ALFSB.BINDERID AND ALFSF.SCHEMAID = ALFSB.SCHEMAID INNER JOIN {0} AS {1} ", ObjectPredecessor.m_TableName, tableVarAliasTemp);
								BinderandFileSelect_New.AppendFormat(" ON {0}.{1} = {2}.{3} ", tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable, tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName);
								BinderandFileSelect_New.AppendFormat(JoinQuery_Temp.ToString());
								// The schema is matched on ALFSB.SCHEMAID, which the join to
								// ALFS_BINDER already makes equal to ALFSF.SCHEMAID.
								BinderandFileSelect_New.AppendFormat(" INNER JOIN ALOM_SCHEMA ALSC ON  ALSC.SCHEMAID = ALFSB.SCHEMAID WHERE ALSC.FIELDNAME = ''{0}''AND ALSC.OBJECTTYPEID = {1}",binderFieldName,ObjectPredecessor.m_ObjectTypeID);
								REandRFSelectQuery.AppendFormat(BinderandFileSelect_New.ToString());
							}
						}
					}
				}
				// File-only objects build one file row per FILE field. The loop resets fileSelect
				// and the column count for every custom field, and file columns begin right after
				// the prefix, with no 34-column gap.
				if (boolbinder == false)
				{
					if (boolfile == true)
					{
						fileSelect_New = new StringBuilder();
						fileSelect_New.AppendFormat(fileSelect.ToString());
						foreach (FieldCollection fc in HierarchyObj.CustomFieldCollectionList)
						{
							lastActualValidColumn = baseColumnCount;
							fileSelect.Remove(0, fileSelect.Length);
							fileSelect.AppendFormat(fileSelect_New.ToString());

							if (fc.m_FieldDataType.ToUpper() == "FILE")
							{
								fileFieldName = fc.m_FieldName;
								foreach (DictionaryEntry de in m_NSearchCommonObj.m_FileFields)
								{
									lastActualValidColumn++;
									if (de.Value.ToString() == "DATETIME")
									{
										fileSelect.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, ALFSF.{0})) + ''</YEAR>''", de.Key.ToString());
										fileSelect.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),1,2) + ''</MONTH>''", de.Key.ToString());
										fileSelect.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},101),4,2) + ''</DAY>''", de.Key.ToString());
										fileSelect.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),12,2) + ''</HOUR>''", de.Key.ToString());
										fileSelect.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),15,2) + ''</MINUTE>''", de.Key.ToString());
										fileSelect.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), ALFSF.{0},121),18,2) + ''</SECOND>'','''')", de.Key.ToString());
									}
									else if (de.Value.ToString() == "CURRENCY")
									{
										fileSelect.AppendFormat(",ISNULL(''<CURRENCY>'' + ALFSF.{0} + ''</CURRENCY>'','''')", de.Key.ToString() + "_C");
										fileSelect.AppendFormat(" + ISNULL(''<AMOUNT>'' + CAST(ALFSF.{0} AS DECIMAL(30,4))+ ''</AMOUNT>'','''')", de.Key.ToString() + "_A");
									}
									else if (de.Key.ToString() == "FIELDNAME")
									{
										fileSelect.AppendFormat(", ISNULL(ALSC.{0},'''')", de.Key.ToString());
									}
									else
									{
										fileSelect.AppendFormat(", ISNULL(ALFSF.{0},'''')", de.Key.ToString());
									}
								}
								// Pads to the total minus the partition columns when sort values
								// exist, and to the full total otherwise.
								if (lastActualValidColumn < m_NSearchCommonObj.m_TotalNumberOfFields)
								{
									padColumnCount = 0;
									if (sVal != null && sVal.Count > 0)
									{
										padColumnCount = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - lastActualValidColumn;
										fileSelect = AddNullstoQuery(padColumnCount, fileSelect);
										if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
										{
											// The tail is the BinderandFileSelect text built for
											// the object row, which holds each ordered value
											// unchanged.
											fileSelect.Append(BinderandFileSelect.ToString());										
										}
									}
									else
									{
										fileSelect = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - lastActualValidColumn, fileSelect);
									}
								}
								fileSelect.AppendFormat(" FROM ALFS_FILE AS ALFSF INNER JOIN @{0} AS {1} ON ALFSF.OBJECTID = {1}.{2}", ObjectPredecessor.m_EveryOneUserTableName.Trim(), tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
								fileSelect.AppendFormat(" INNER JOIN {0} AS {1} ON {1}.{2} = {3}.{4} ", ObjectPredecessor.m_TableName, tableVarAliasTemp, ObjectPredecessor.m_PrimaryKeyName, tableVarAlias, ObjectPredecessor.m_PrimaryKeyforTableVariable);
								fileSelect.AppendFormat(JoinQuery_Temp.ToString());
								fileSelect.AppendFormat(" INNER JOIN ALOM_SCHEMA ALSC ON ALSC.SCHEMAID = ALFSF.SCHEMAID WHERE  ALSC.FIELDNAME = ''{0}'' AND ALSC.OBJECTTYPEID = {1} ", fileFieldName, ObjectPredecessor.m_ObjectTypeID);
								REandRFSelectQuery.AppendFormat(fileSelect.ToString());
								fileSelect.Remove(0, fileSelect.Length);
							}
						}
					}
				}
				// Empties the alias dictionary before a normal return; the early-exit paths jump
				// past this step.
				if (predTableNamesForAlias != null)
				{
					predTableNamesForAlias.Clear();
				}
                // Every non-null helper result has already jumped to RETURN_POINT, so returnValue
                // is null here and the method reports success.
                retVal = returnValue;
				RETURN_POINT:
					return retVal;
			}
			
			catch(Exception exp)
			{
				// Any exception is returned as a generic unexpected-error OMError carrying that
				// exception, for example a missing parent or sort partition, or a non-numeric sort
				// value. REandRFSelectQuery may by then hold part of the text.
				retVal = new OMError(OMErrorCodes.RetVal_GE_UNEXPECTED, 
					"Exception in FormFileSystemSelectQuery", OMErrorObjectType.REQUEST, 
					 "", OMErrorType.OME_TYPE_UNEXPECTED, exp, "");
				return retVal;
			}
		}	
	}
}
