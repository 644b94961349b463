/*
 * Builds SQL Server query text and runs the finished query. The text covers a table of target
 * object IDs, permission filtering over those IDs, FOR XML EXPLICIT structure columns and an ORDER
 * BY clause. PrepareDynamicSQLForAccessControlCheck embeds the target-object text and appends
 * permission tables that read its @TEOBJECT. FormTEXMLStructureQuery advances the shared counter
 * in m_NSearchCommonObj and writes each field's structure column name, which AddSortColumnsToList
 * later reads, so structure text must be formed before the sort clause. The builders report
 * failures as an OMError, null meaning success. ExecutePagingDynamicSQLEx transforms the query's
 * XML with an XSLT file, then ProcessPagingXML moves the total record count onto the root element.
 */
namespace Welbeza.DataAccessLayer
{

    #region classes

    public partial class SQLQueryProcessor : QueryProcessor
    {

		#region Utility functions

		/// <summary>
		/// This function forms dynamic sql for checking access control at
		/// database level.
		/// </summary>
		/// <Param name="TETablename"></Param>
		/// <Param name="PrimaryKey"></param>
		/// <Param name="WhereClause"></Param>
		/// <Param name="CommaSeparatedTargetObjectIDs"></Param>
		/// <Param name="UserID"></Param>
		/// <Param name="GroupIDs"></Param>
		/// <Param name="RequestedAccessRightValue"></Param>
		/// <Param name="DynamicSQLForAccessControlCheck"></Param>
		/// <returns></returns>
		private OMError PrepareDynamicSQLForAccessControlCheck(string TETablename, string PrimaryKey, string WhereClause, string CommaSeparatedTargetObjectIDs, string UserID, string GroupIDs, int RequestedAccessRightValue, ref string DynamicSQLForAccessControlCheck)
		{
			// Builds one batch: the Everyone group ID lookup, the target-object text from
			// PrepareDynamicSQLForPopulatingTargetObjectTable, then three table variables ending
			// in @TEAUTHEVERYONEUSER. The out text is assigned only on success; on failure it
			// keeps its incoming value and an OMError is returned.
			OMError omError = null;
			System.Text.StringBuilder sbDynamicSQLForAccessControlCheck = null;
			System.Text.StringBuilder sbAccessors = null;
			string PreparedTargetObjectTableSQL = null;

			try
			{
				// A non-numeric entry throws ArgumentException, which the catch below turns into
				// an OMError before any ID is spliced into the SQL text.
				EnsureNumericIDList(UserID);
				EnsureNumericIDList(GroupIDs);

				sbDynamicSQLForAccessControlCheck = new System.Text.StringBuilder();
				sbAccessors = new System.Text.StringBuilder();
				// Accessors are the user plus the groups, e.g. UserID 10 and GroupIDs "20,30" give
				// "10,20,30"; with no groups only the user ID is used.
				if (!string.IsNullOrEmpty(GroupIDs))
				{
					sbAccessors.AppendFormat("{0},{1}", UserID, GroupIDs);
				}
				else
				{
					sbAccessors.AppendFormat("{0}", UserID);
				}

				//Get ID of Everyone group
				sbDynamicSQLForAccessControlCheck.Append( @" DECLARE @EVERYONEID NUMERIC SELECT @EVERYONEID = (SELECT ACCESSORROLEID FROM ALOM_ACCESSORROLE 
                                      WHERE ACCESSORROLENAME = ''EveryOne'')");

				// The Everyone lookup above uses doubled quotes, which read as single quotes only
				// when this batch sits inside an enclosing SQL string literal. The statements
				// appended after this read @TEOBJECT, which the prepared text declares only when
				// target IDs or a where clause are given; an error from it is returned as is.
				if ((omError = this.PrepareDynamicSQLForPopulatingTargetObjectTable(TETablename, PrimaryKey, WhereClause, CommaSeparatedTargetObjectIDs, ref PreparedTargetObjectTableSQL)) == null)
				{
					sbDynamicSQLForAccessControlCheck.Append(PreparedTargetObjectTableSQL);
				}
				else
				{
					return omError;
				}

				//use the sbAccessors to find explicit/group permisision
				sbDynamicSQLForAccessControlCheck.AppendFormat(
					@" DECLARE @TEAUTHEVERYONEUSER1 TABLE (OBJECTID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)
                                            INSERT INTO @TEAUTHEVERYONEUSER1 (OBJECTID, PRIVILEGEVALUE, ACCESSORID)
                                            SELECT TEO.FILTEREDOBJID, MAX(AUTH.PRIVILEGEVALUE) AS PRIVILEGEVALUE,{0}
                                            FROM @TEOBJECT TEO INNER JOIN ALOM_AUTHORIZATION AUTH ON AUTH.OBJECTID = TEO.FILTEREDOBJID
                                            AND AUTH.ACCESSORID IN ({1})
                                            GROUP BY TEO.FILTEREDOBJID HAVING MAX(AUTH.PRIVILEGEVALUE) >= {2} AND MAX(AUTH.PRIVILEGEVALUE) <> 5", UserID, sbAccessors, RequestedAccessRightValue);


				//get the objects with no explicit/group permission
				sbDynamicSQLForAccessControlCheck.AppendFormat(
					@" DECLARE @TEAUTHEVERYONEUSER2 TABLE (OBJECTID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)
                                            INSERT INTO @TEAUTHEVERYONEUSER2 (OBJECTID, PRIVILEGEVALUE, ACCESSORID)
                                            SELECT TEO.FILTEREDOBJID, MAX(AUTH.PRIVILEGEVALUE) AS PRIVILEGEVALUE,AUTH.ACCESSORID
                                            FROM @TEOBJECT TEO
                                            LEFT OUTER JOIN ALOM_AUTHORIZATION AUTH ON AUTH.OBJECTID = TEO.FILTEREDOBJID
                                            AND AUTH.ACCESSORID IN ({0})
                                            GROUP BY TEO.FILTEREDOBJID, AUTH.ACCESSORID HAVING MAX(AUTH.PRIVILEGEVALUE) IS NULL", sbAccessors);

				//Combine the permission values to detect no permission(no explicit/group permission at object level)
				sbDynamicSQLForAccessControlCheck.AppendFormat(
					 @" DECLARE @TEAUTHEVERYONEUSER TABLE (FILTEREDOBJID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)
                                            INSERT INTO @TEAUTHEVERYONEUSER (FILTEREDOBJID, PRIVILEGEVALUE, ACCESSORID)
                                            SELECT TEAG1.OBJECTID,TEAG1.PRIVILEGEVALUE,TEAG1.ACCESSORID FROM @TEAUTHEVERYONEUSER1 TEAG1
                                            UNION
                                            SELECT TEG2.OBJECTID, MAX(AUTH.PRIVILEGEVALUE), @EVERYONEID 
                                            FROM @TEAUTHEVERYONEUSER2 TEG2
                                            INNER JOIN ALOM_AUTHORIZATION AUTH ON TEG2.OBJECTID = AUTH.OBJECTID
                                            AND AUTH.ACCESSORID IN (@EVERYONEID)
                                            GROUP BY TEG2.OBJECTID
                                            HAVING MAX(AUTH.PRIVILEGEVALUE) >= {0} and MAX(AUTH.PRIVILEGEVALUE) <> 5"
				, RequestedAccessRightValue);

				// @TEAUTHEVERYONEUSER now holds objects whose highest privilege among the user and
				// group rows reaches the requested value, with ACCESSORID set to the user ID. It
				// also holds objects with no row at all for those accessors whose Everyone rows
				// reach it, with ACCESSORID set to the Everyone ID. A maximum of exactly 5
				// excludes an object in both branches. Example with requested 2: object 8 with
				// only an Everyone row of 3 is kept. Object 9, with a user row of 1 and an
				// Everyone row of 4, is dropped, since Everyone is consulted only when no accessor
				// row exists.
				DynamicSQLForAccessControlCheck = sbDynamicSQLForAccessControlCheck.ToString();


			}
			catch (System.Exception exp)
			{
				// Covers the ArgumentException from EnsureNumericIDList as well as any failure
				// while building the text.
				omError = new OMError(OMErrorCodes.PREPAREDYNAMICSTRUCTUREQUERY, "Exception in PrepareDynamicSQLForAccessControlCheck", OMErrorObjectType.QUERYPROCESSOR, "", OMErrorType.EXCEPTION, exp, "");
				return omError;
			}
			return null;
		}

		/// <summary>
		/// Ensures that every entry of a comma separated identifier list is numeric.
		/// </summary>
		/// <param name="CommaSeparatedIDs"></param>
		private static void EnsureNumericIDList(string CommaSeparatedIDs)
		{
			// Null or empty means no IDs and passes without a check.
			if (string.IsNullOrEmpty(CommaSeparatedIDs))
			{
				return;
			}
			// Empty entries, as in "1,,2", are skipped, and each entry is trimmed, so " 10, 20"
			// passes.
			foreach (string id in CommaSeparatedIDs.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				decimal number;
				// Accepts an optional leading sign and a decimal point in invariant culture, so
				// "-3.5" passes while "1e5", "1;2" or text with letters throws. Nothing is
				// returned, so callers keep using their unchanged text, spaces included.
				if (!decimal.TryParse(id.Trim(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out number))
				{
					throw new System.ArgumentException("Identifier list contains a non-numeric value.");
				}
			}
		}

		/// <summary>
		/// This function forms dynamic sql for populating target object table 
		/// based on where clause & comma seperated target obj ids.
		/// </summary>
		/// <Param name="TETablename"></Param>
		/// <Param name="PrimaryKey"></Param>
		/// <Param name="WhereClause"></Param>
		/// <Param name="CommaSeparatedTargetObjectIDs"></Param>
		/// <Param name="DynamicSQLForPopulatingTargetObjectTable"></Param>
		/// <returns></returns>
		private OMError PrepareDynamicSQLForPopulatingTargetObjectTable(string TETablename, string PrimaryKey, string WhereClause, string CommaSeparatedTargetObjectIDs, ref string DynamicSQLForPopulatingTargetObjectTable)
		{
			// Produces text that declares @TEOBJECT and fills it with the given IDs, intersected
			// with the rows of TETablename that the where clause selects. With only a where clause
			// it inserts that query's keys, and with neither it yields an empty string and
			// declares nothing. WhereClause is placed straight after the table name, so it must be
			// text that can follow FROM table, such as one beginning with WHERE.
			OMError omError = null;
			System.Text.StringBuilder sbDynamicSQLForPopulatingTargetObjectTable = null;
			string[] aCommaSeparatedTargetObjectIDs = null;
			string[] delim = { "," };
			// Lists of this many IDs or more are split into chunks of this size, each written as
			// its own INSERT statement.
			System.Int64 ObjectCountInEachQuery = 1000;
			System.Int64 iCountObjectsInEachQuery = 0;
			System.Int64 iFirstObjectInQuery = 0;
			string finalId = null;
			string aSubCommaSeparatedTargetObjectIDs = null;
			try
			{
				// Checked first because each ID is later spliced into SELECT statements as a
				// literal.
				EnsureNumericIDList(CommaSeparatedTargetObjectIDs);

				sbDynamicSQLForPopulatingTargetObjectTable = new System.Text.StringBuilder();


				//prepare temporary target objects table based on the comma separated string of object ids
				if (!string.IsNullOrEmpty(CommaSeparatedTargetObjectIDs))
				{
					aCommaSeparatedTargetObjectIDs = CommaSeparatedTargetObjectIDs.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);

					// The count comes from the split array, so empty entries are not counted.
					if (aCommaSeparatedTargetObjectIDs.LongLength >= ObjectCountInEachQuery)
					{
						// With a where clause the chunks go into @TEMPTEOBJECT first, because the
						// intersection with the where clause is done once after all chunks.
						if (!string.IsNullOrEmpty(WhereClause))
						{
							sbDynamicSQLForPopulatingTargetObjectTable.Append("DECLARE @TEMPTEOBJECT TABLE (FILTEREDOBJID NUMERIC)");
						}
						else
						{
							sbDynamicSQLForPopulatingTargetObjectTable.Append("DECLARE @TEOBJECT TABLE (FILTEREDOBJID NUMERIC)");
						}

						// Example with 2500 IDs: chunks cover positions 0-999, 1000-1999 and
						// 2000-2499, giving three INSERT statements; with exactly 1000 IDs the
						// loop runs once.
						do
						{
							if (!string.IsNullOrEmpty(WhereClause))
							{
								sbDynamicSQLForPopulatingTargetObjectTable.Append(" INSERT INTO @TEMPTEOBJECT (FILTEREDOBJID)");
							}
							else
							{
								sbDynamicSQLForPopulatingTargetObjectTable.Append(" INSERT INTO @TEOBJECT (FILTEREDOBJID)");
							}
							// iFirstObjectInQuery marks the chunk start and
							// iCountObjectsInEachQuery its exclusive end; the end is clamped to
							// the array length for the last, shorter chunk.
							iFirstObjectInQuery = iCountObjectsInEachQuery;
							iCountObjectsInEachQuery = iCountObjectsInEachQuery + ObjectCountInEachQuery;
							if (aCommaSeparatedTargetObjectIDs.LongLength >= iCountObjectsInEachQuery)
							{
								finalId = aCommaSeparatedTargetObjectIDs[iCountObjectsInEachQuery - 1];
							}
							else
							{
								iCountObjectsInEachQuery = aCommaSeparatedTargetObjectIDs.LongLength;
								finalId = aCommaSeparatedTargetObjectIDs[iCountObjectsInEachQuery - 1];

							}


							// The chunk is taken by position from the split ids, so it ends at its
							// last id even where that id's text also stands inside an earlier id.
							aSubCommaSeparatedTargetObjectIDs = string.Join(",", aCommaSeparatedTargetObjectIDs, (int)iFirstObjectInQuery, (int)(iCountObjectsInEachQuery - iFirstObjectInQuery));
							// Holds the IDs left after this chunk; the loop itself steps through
							// the array by position.
							CommaSeparatedTargetObjectIDs = string.Join(",", aCommaSeparatedTargetObjectIDs, (int)iCountObjectsInEachQuery, (int)(aCommaSeparatedTargetObjectIDs.LongLength - iCountObjectsInEachQuery));



							if (CommaSeparatedTargetObjectIDs.Trim().StartsWith(","))
							{
								CommaSeparatedTargetObjectIDs = CommaSeparatedTargetObjectIDs.Remove(0, 1);
							}


							// A chunk "1,2,3" becomes " SELECT 1 UNION ALL SELECT 2 UNION ALL
							// SELECT 3", the row set the preceding INSERT consumes.
							aSubCommaSeparatedTargetObjectIDs = aSubCommaSeparatedTargetObjectIDs.Replace(",", " UNION ALL SELECT ");
							aSubCommaSeparatedTargetObjectIDs = aSubCommaSeparatedTargetObjectIDs.Insert(0, " SELECT ");

							sbDynamicSQLForPopulatingTargetObjectTable.Append(" " + aSubCommaSeparatedTargetObjectIDs);
						}
						while (aCommaSeparatedTargetObjectIDs.LongLength > iCountObjectsInEachQuery);

						//Finally intersect the records with the where clause
						if (!string.IsNullOrEmpty(WhereClause))
						{

							// In this branch @TEOBJECT is declared only here, after all chunks,
							// and holds the IDs found both in the list and in the where clause
							// query.
							sbDynamicSQLForPopulatingTargetObjectTable.AppendFormat(@" DECLARE @TEOBJECT TABLE (FILTEREDOBJID NUMERIC)
                                                         INSERT INTO @TEOBJECT (FILTEREDOBJID)
                                                         SELECT TE.FILTEREDOBJID FROM @TEMPTEOBJECT AS TE INTERSECT SELECT {0}.{1} FROM {0} {2}", TETablename, PrimaryKey, WhereClause);
						}
					}
					else
					{


						// Below the chunk size, the original string is used as it stands rather
						// than the split array.
						sbDynamicSQLForPopulatingTargetObjectTable.Append("DECLARE @TEOBJECT TABLE (FILTEREDOBJID NUMERIC)");

						sbDynamicSQLForPopulatingTargetObjectTable.Append(" INSERT INTO @TEOBJECT (FILTEREDOBJID)");

						//convert string as " 1 UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4"
						CommaSeparatedTargetObjectIDs = CommaSeparatedTargetObjectIDs.Replace(",", " UNION ALL SELECT ");
						CommaSeparatedTargetObjectIDs = CommaSeparatedTargetObjectIDs.Insert(0, " SELECT ");

						// INTERSECT binds tighter than UNION ALL in SQL Server, so the parentheses
						// make the whole ID list take part in the intersection below instead of
						// only its last SELECT.
						sbDynamicSQLForPopulatingTargetObjectTable.Append(" (" + CommaSeparatedTargetObjectIDs + ")");

						//Finally intersect the records with the where clause
						if (!string.IsNullOrEmpty(WhereClause))
						{

							sbDynamicSQLForPopulatingTargetObjectTable.AppendFormat(" INTERSECT SELECT {0}.{1} FROM {0} {2}", TETablename, PrimaryKey, WhereClause);
						}
					}
				}
				else if (!string.IsNullOrEmpty(WhereClause))
				{

					// With no IDs, every key the where clause selects becomes a target object.
					sbDynamicSQLForPopulatingTargetObjectTable.Append("DECLARE @TEOBJECT TABLE (FILTEREDOBJID NUMERIC)");

					sbDynamicSQLForPopulatingTargetObjectTable.Append(" INSERT INTO @TEOBJECT (FILTEREDOBJID)");

					sbDynamicSQLForPopulatingTargetObjectTable.AppendFormat(" SELECT {0}.{1} FROM {0} {2}", TETablename, PrimaryKey, WhereClause);

				}
				DynamicSQLForPopulatingTargetObjectTable = sbDynamicSQLForPopulatingTargetObjectTable.ToString();
			}
			catch (System.Exception exp)
			{
				omError = new OMError(OMErrorCodes.PREPAREDYNAMICSTRUCTUREQUERY, "Exception in PrepareDynamicSQLForPopulatingTargetObjectTable", OMErrorObjectType.QUERYPROCESSOR, "", OMErrorType.EXCEPTION, exp, "");
				return omError;
			}
			return null;
		}

		/// <summary>
		/// Collects sort columns into a dictionary keyed by structure column name, then appends one
		/// ORDER BY clause to REandRFSelectQuery in the dictionary's enumeration order. Nothing is
		/// appended if no column is found. Because keys are unique, a column keeps the direction it
		/// was first added with.
		/// </summary>
		private OMError FormSortClause(ref System.Text.StringBuilder REandRFSelectQuery)
		{
			OMError omError = null;
			OMError temOmError = null;
			bool IsFirstClause;
			System.Collections.ArrayList TobeProcessedCls = new System.Collections.ArrayList();

			string ColName = null;
			System.Collections.Generic.Dictionary<string, string> ColumnsToSort = new System.Collections.Generic.Dictionary<string, string>();
			System.Int64 currNodeId = 0;
			try
			{
				foreach (HierarchyObject tmpHierarchyObject in this.m_NSearchCommonObj.HierarchyObjectList)
				{
					// Each root object (parent ID 0) sorts descending on its [Type!2] column, the
					// header FormTEXMLStructureQuery gives the object-type column when its counter
					// starts at 0. A second root with the same type name makes Add throw, which
					// becomes an OMError.
					if (tmpHierarchyObject.m_ParentID == 0)
					{
						ColName = "[" + tmpHierarchyObject.m_ObjectTypeName + "!2]";
						ColumnsToSort.Add(ColName, " DESC");
						temOmError = this.AddSortColumnsToList(tmpHierarchyObject, true, ref ColumnsToSort);
						if (temOmError != null) { return temOmError; }
					}
				}

				// Each sort partition column is added ascending unless already present, then the
				// child objects of its tag contribute their own sort columns.
				foreach (SortPartitionColumnTagIDPair spCol in this.m_NSearchCommonObj.m_SPColTagIDList)
				{
					if (!ColumnsToSort.ContainsKey(spCol.SortPartitionStructColumnName))
					{
						ColumnsToSort.Add(spCol.SortPartitionStructColumnName, "ASC");
					}

					TobeProcessedCls.Clear();
					foreach (HierarchyObject TagObj in this.m_NSearchCommonObj.HierarchyObjectList)
					{
						if (TagObj.m_ParentID == spCol.TagID)
						{
							TobeProcessedCls.Add(TagObj.m_TagID);
							temOmError = this.AddSortColumnsToList(TagObj, true, ref ColumnsToSort);
							if (temOmError != null) { return temOmError; }
							// For every child the partitions on this tag are walked again. Sibling
							// partitions that have no siblings of their own add the sort columns
							// of the object whose tag matches that partition's node. Repeats
							// across children add nothing new, since existing keys are skipped.
							foreach (SortPartition cSortPartionObj in this.m_NSearchCommonObj.SortPartitionList)
							{
								if (cSortPartionObj.m_NodeID == spCol.TagID)
								{
									foreach (Sibling cSiblingObj in cSortPartionObj.SiblingList)
									{
										currNodeId = 0;
										currNodeId = cSiblingObj.m_SortPartitionID;

										foreach (SortPartition cSPartionObj in this.m_NSearchCommonObj.SortPartitionList)
										{
											if (cSPartionObj.m_SortPartitionID == currNodeId && cSPartionObj.SiblingList.Count == 0)
											{
												foreach (HierarchyObject SiblingTagObj in this.m_NSearchCommonObj.HierarchyObjectList)
												{
													if (cSPartionObj.m_NodeID == SiblingTagObj.m_TagID)
													{
														temOmError = this.AddSortColumnsToList(SiblingTagObj, true, ref ColumnsToSort);
														if (temOmError != null) { return temOmError; }
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}

				// The first entry opens the clause and later ones follow after commas, e.g. "
				// ORDER BY [Doc!2] DESC , [Doc!2!Name!ELEMENT] ASC ".
				IsFirstClause = false;
				foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in ColumnsToSort)
				{
					if (!IsFirstClause)
					{
						REandRFSelectQuery.AppendFormat(" ORDER BY {0} {1} ", kvp.Key, kvp.Value);
						IsFirstClause = true;
					}
					else
					{
						REandRFSelectQuery.AppendFormat(" , {0} {1} ", kvp.Key, kvp.Value);
					}
				}

				// Any error from AddSortColumnsToList has already returned, so this is null here.
				omError = temOmError;

			}
			catch (System.Exception exp)
			{
				omError = new OMError(OMErrorCodes.GETHIERARCHIES, "Exception in FormSortClause", OMErrorObjectType.DALAYER, "", OMErrorType.EXCEPTION, exp, "");
			}
			return omError;
		}

		/// <summary>
		/// Calls the AddColumnsToTheObjectList with the Primary key and other user mentioned fields
		/// </summary>
		/// <param name="obj_HierarchyObject"></param>
		/// <param name="b_AddPrimaryKeyAtTheEnd"></param>
		/// <returns></returns>
		private OMError AddSortColumnsToList(HierarchyObject obj_HierarchyObject, bool b_AddPrimaryKeyAtTheEnd, ref System.Collections.Generic.Dictionary<string, string> ColumnstoSort)
		{
			// Adds the object's requested sort fields in the order of its SortSpecificationList,
			// each with that specification's direction, then its primary key with the field's own
			// sort type. Requested fields with no matching specification are not added. Columns
			// added before an exception stay in the caller's dictionary.
			OMError omError = null;
			string strFieldName = null;
			string strSortType = null;
			System.Collections.Generic.Dictionary<string, string> alSortColumns = null;

			bool bFldSort = false;
			try
			{
				foreach (FieldCollection objFieldCollection in obj_HierarchyObject.FieldCollectionList)
				{
					bFldSort = false;
					if (objFieldCollection.m_IsSortRequested)
					{
						// If several requested fields are marked as primary key, only the last one
						// is kept.
						if (objFieldCollection.m_IsPrimaryKey)
						{
							strFieldName = objFieldCollection.m_StructureColumnName;
							strSortType = objFieldCollection.m_SortType;
						}
						else
						{
							// CURRENCY fields, compared after ToUpper, never become sort columns
							// here.
							if (!string.IsNullOrEmpty(objFieldCollection.m_FieldDataType) && objFieldCollection.m_FieldDataType.ToUpper().CompareTo("CURRENCY") == 0)
							{
								bFldSort = true;
							}

							if (!bFldSort)
							{
								if (alSortColumns == null)
								{
									alSortColumns = new System.Collections.Generic.Dictionary<string, string>();
								}
								// Maps the field name to the structure column name that
								// FormTEXMLStructureQuery wrote; a repeated field name makes Add
								// throw and the method returns an OMError.
								alSortColumns.Add(objFieldCollection.m_FieldName, objFieldCollection.m_StructureColumnName);
							}
						}
					}
				}

				if (alSortColumns != null && alSortColumns.Count > 0)
				{
					// Example: specifications Amount DESC then Name ASC, where Amount is CURRENCY
					// and Name a requested text field. Amount is skipped and Name's structure
					// column is added ASC; a requested key ID with sort type ASC is then appended
					// after it.
					foreach (SortSpecification objSortSpecification in obj_HierarchyObject.SortSpecificationList)
					{
						if (alSortColumns.ContainsKey(objSortSpecification.m_SortFieldName))
						{
							if (ColumnstoSort == null)
							{
								ColumnstoSort = new System.Collections.Generic.Dictionary<string, string>();
								ColumnstoSort.Add(alSortColumns[objSortSpecification.m_SortFieldName], objSortSpecification.m_SortOrder);
							}
							else if (!ColumnstoSort.ContainsKey(alSortColumns[objSortSpecification.m_SortFieldName]))
							{
								ColumnstoSort.Add(alSortColumns[objSortSpecification.m_SortFieldName], objSortSpecification.m_SortOrder);
							}
						}
					}
				}

				// The key goes last, and only when both its column name and sort type are set and
				// the relationship name is not FILESYSTEM.
				if (b_AddPrimaryKeyAtTheEnd && !string.IsNullOrEmpty(strFieldName) && !string.IsNullOrEmpty(strSortType) && obj_HierarchyObject.m_RelationshipName != "FILESYSTEM" && !ColumnstoSort.ContainsKey(strFieldName))
				{
					ColumnstoSort.Add(strFieldName, strSortType);
				}
			}
			catch (System.Exception exp)
			{
				omError = new OMError(OMErrorCodes.GETHIERARCHIES, "Exception in AddSortColumnsToList", OMErrorObjectType.DALAYER, "", OMErrorType.EXCEPTION, exp, "");
			}
			return omError;
		}

		/// <summary>
		/// Appends the first row of a FOR XML EXPLICIT query: tag 1 with no parent, a NULL column
		/// for the collection element and a literal for the object-type element. One NULL column
		/// per field and aggregate attribute follows. Headers follow
		/// Element!Tag!Attribute!Directive, and the tag numbers come from the shared counter
		/// m_ParentNodeNumber.
		/// </summary>
		private OMError FormTEXMLStructureQuery(HierarchyObject HierarchyObj, ref System.Text.StringBuilder TEXMLStructQuery)
		{
			OMError omError = null;
			OMError temOmError = null;
			try
			{
				TEXMLStructQuery.Append(" SELECT 1 AS TAG, NULL AS PARENT");
				// Two tag numbers are drawn per call. A counter at 0 gives [Docs!1] and [Doc!2],
				// and m_ActualTagID becomes 2; every further call keeps advancing the same
				// counter.
				this.m_NSearchCommonObj.m_ParentNodeNumber++;
				TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}]", HierarchyObj.m_CollectionName, this.m_NSearchCommonObj.m_ParentNodeNumber);
				this.m_NSearchCommonObj.m_ParentNodeNumber++;
				// The doubled quotes again read as one quote only inside an enclosing SQL string
				// literal.
				TEXMLStructQuery.AppendFormat(", ''zzz'' AS [{0}!{1}]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber);

				HierarchyObj.m_ActualTagID = this.m_NSearchCommonObj.m_ParentNodeNumber;

				if (HierarchyObj.FieldCollectionList.Count > 0)
				{
					foreach (FieldCollection objFieldCollection in HierarchyObj.FieldCollectionList)
					{
						if (!objFieldCollection.m_IsHidden)
						{
							// The header stored in m_StructureColumnName matches the appended
							// column exactly, so sort columns built from it name this column.
							// DATETIME and CURRENCY use XML, the numeric types use ELEMENTXSINIL
							// so NULLs still yield an element marked xsi:nil, and all others use
							// ELEMENT. The match is case-sensitive.
							switch (objFieldCollection.m_FieldDataType)
							{
								case "DATETIME":
								case "CURRENCY":
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!XML]";
									break;
								case "INTEGER":
								case "BIGINT":
								case "FLOAT":
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENTXSINIL]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!ELEMENTXSINIL]";
									break;
								default:
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!ELEMENT]";
									break;
							}
						}
						else
						{
							// Hidden fields get the same directives plus HIDE, which keeps the
							// column out of the XML while leaving it usable in ORDER BY.
							// CURRENCY_A takes ELEMENT!HIDE, like the default.
							switch (objFieldCollection.m_FieldDataType)
							{
								case "DATETIME":
								case "CURRENCY":
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML!HIDE]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!XML!HIDE]";
									break;
								case "CURRENCY_A":
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT!HIDE]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!ELEMENT!HIDE]";
									break;
								case "INTEGER":
								case "BIGINT":
								case "FLOAT":
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENTXSINIL!HIDE]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!ELEMENTXSINIL!HIDE]";
									break;
								default:
									TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT!HIDE]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objFieldCollection.m_Alias);
									objFieldCollection.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + this.m_NSearchCommonObj.m_ParentNodeNumber + "!" + objFieldCollection.m_Alias + "!ELEMENT!HIDE]";
									break;
							}
						}
					}
				}

				if (HierarchyObj.AggregateAttrList.Count > 0)
				{
					// Aggregate columns always use ELEMENT and, unlike fields, record no structure
					// column name.
					foreach (AggregateAttributes objAggrAttribute in HierarchyObj.AggregateAttrList)
					{
						TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", HierarchyObj.m_ObjectTypeName, this.m_NSearchCommonObj.m_ParentNodeNumber, objAggrAttribute.m_Alias);
					}
				}
				omError = temOmError;
			}
			catch (System.Exception exp)
			{
				omError = new OMError(OMErrorCodes.GETHIERARCHIES, "Exception in FormTEXMLStructureQuery", OMErrorObjectType.DALAYER, "", OMErrorType.EXCEPTION, exp, "");
			}
			return omError;
		}
		#endregion

		/// <summary>
		/// Runs DynamicSQL, which must return XML since it is read with ExecuteXmlReader, and
		/// transforms it with Binaries/PlainXML.xslt under the installation directory. The reshaped
		/// text is left in SPOutputXML. Any exception, including one from ProcessPagingXML, comes
		/// back as an OMError, and SPOutputXML may then already hold the transformed but unreshaped
		/// text.
		/// </summary>
		public override Welbeza.OMError ExecutePagingDynamicSQLEx(string DynamicSQL, string ConnectionString, Welbeza.NSearchCommon NSearchCommonObj, ref string SPOutputXML)
		{
			System.Text.StringBuilder installationdir = null;
			System.Xml.XmlDocument tenantXMLDoc = null;
			Welbeza.OMError omError = null;
			System.Xml.XmlReader OutputXMLReader = null;

			try
			{
				// With no connection string given, the tenant configuration file is read and its
				// CONNECTIONSTRINGFORSP value decrypted. If that node is missing, Open later fails
				// on the unset connection string and the catch below returns an OMError.
				if (ConnectionString == null || string.IsNullOrEmpty(ConnectionString))
				{
					installationdir = new System.Text.StringBuilder();
					Welbeza.ALCommon.GetInstallationDir();
					installationdir.AppendFormat("{0}", Welbeza.ALCommon.GetTenantXMLPath(TenantName));

					tenantXMLDoc = new System.Xml.XmlDocument();
					// With no resolver, loading the file fetches no external DTDs or entities.
					tenantXMLDoc.XmlResolver = null;
					tenantXMLDoc.Load(installationdir.ToString());

					if (tenantXMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP") != null)
					{
						ConnectionString = Welbeza.ALCommon.Decrypt(tenantXMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP").InnerText);
					}
				}
				
				try
				{
					using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(ConnectionString))
					{
						using (System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(DynamicSQL, sqlConnection))
						{
							sqlConnection.Open();

										OutputXMLReader = sqlCommand.ExecuteXmlReader();

										// Whitespace in the query result is preserved into the
										// transform.
										System.Xml.XPath.XPathDocument ObjXPathDoc = new
												System.Xml.XPath.XPathDocument(OutputXMLReader, System.Xml.XmlSpace.Preserve);

										string strPlainXMLXsl = System.IO.Path.Combine(Welbeza.ALCommon.GetInstallationDir(), "Binaries", "PlainXML.xslt");
										System.Xml.Xsl.XslTransform Transform = new
												System.Xml.Xsl.XslTransform();

										Transform.Load(strPlainXMLXsl);

										System.IO.StringWriter ObjStrWriter = new System.IO.StringWriter();

										Transform.Transform(ObjXPathDoc, null, ObjStrWriter);

										SPOutputXML = ObjStrWriter.ToString();

										ObjStrWriter.Close();
										ObjStrWriter.Dispose();
										ObjStrWriter = null;

										//Paging Code handling
										ProcessPagingXML(ref SPOutputXML);
							 }
					}
        }
				catch
				{
					// Rethrown unchanged, so the finally closes the reader and the outer catch
					// builds the OMError.
					throw;
				}
				finally
				{
					// The reader is not in a using block, so it is closed here, and only if still
					// open.
					if (OutputXMLReader != null)
						if (OutputXMLReader.ReadState != System.Xml.ReadState.Closed)
							OutputXMLReader.Close();
				}

				return omError;
			}
			catch (System.Exception exp)
			{
				omError = new Welbeza.OMError(Welbeza.OMErrorCodes.GETHIERARCHIES, "Exception in ExecuteDynamicSQL", Welbeza.OMErrorObjectType.DALAYER, "", Welbeza.OMErrorType.EXCEPTION, exp, "");
				return omError;
			}
		}

		/// <summary>
		/// Code to process and remove XML header available in paginig
		/// </summary>
		/// <param name="xml"></param>
		private void ProcessPagingXML(ref string xml)
		{
			// Expects an XML declaration, then the root element, then a last <Paging element
			// carrying TotalRecordCount. Drops the declaration and everything from <Paging on, and
			// copies the count onto the root, e.g. '<?xml ...?><Docs><Doc/></Docs><Paging
			// TotalRecordCount="42"/>' becomes '<Docs TotalRecordCount="42"><Doc/></Docs>'.
			// Without <Paging, Substring gets -1 and throws ArgumentOutOfRangeException.
			string xmlInfo = xml.Substring(0, xml.LastIndexOf("<Paging"));
			// The root element starts two characters past the index of '?>'.
			int iTagStart = "<?".Length + xml.IndexOf("?>");

			string tempxml = xml.Substring(iTagStart, xml.LastIndexOf("<Paging") - iTagStart);
			string paging = xml.Substring(xml.LastIndexOf("<Paging"));

			// The length is the 18-character prefix TotalRecordCount=" plus the span between the
			// first and last double quote. For <Paging TotalRecordCount="42"/> the quotes sit at
			// 25 and 28, giving 21, exactly TotalRecordCount="42". This holds only while that
			// attribute's quotes are the first and last in the Paging text.
			int iTagLength = "TotalRecordCount=\"".Length + paging.LastIndexOf("\"") - paging.IndexOf("\"");


			string totalrecordcount = paging.Substring(paging.IndexOf("TotalRecordCount="), iTagLength);

			// PropertySep equals the index of the first '>', so majortag is the root's opening tag
			// without it, e.g. "<Docs". For a self-closing "<Docs/>" the trailing '/' is cut so
			// the count lands before "/>".
			int PropertySep = "<".Length + tempxml.IndexOf(">") - 1;
			string majortag = tempxml.Substring(0, PropertySep);
			if (majortag.EndsWith("/"))
			{
				majortag = tempxml.Substring(0, PropertySep - 1);
			}
			// Only the root element, which tempxml starts with, takes the count.
			tempxml = majortag + " " + totalrecordcount + tempxml.Substring(majortag.Length);

			// Assigned only at the end, so on an exception the caller's string is left as it was.
			xml = tempxml;

		}
    }

    #endregion
}
