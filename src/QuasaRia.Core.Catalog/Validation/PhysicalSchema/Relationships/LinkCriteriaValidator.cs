/*
 * Confirms that every table and column named by a relationship's link criteria exists, asking the
 * catalog provider. Errors go as plain strings into a list the caller supplies, not into the
 * catalog validator's message list. ValidateColumns dispatches on the concrete criteria type to
 * one private method per type. Each of those methods checks its table and column pairs and adds
 * one message per missing column. Nothing is returned, so the caller judges validity by whether
 * the list grew, and criteria of an unhandled type throw.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Relationships
{
    using System;
    using System.Collections.Generic;
    using Core.Contracts;

    public class LinkCriteriaValidator
    {
        /// <summary>
        /// relationshipName is used only in message text. validationErrors is written to only when
        /// a column is missing.
        /// </summary>
        public void ValidateColumns(SerializedObjects.Dimensions.DimensionLinks.LinkCriteria linkCriteria, string relationshipName, CatalogProvider catalogProvider, List<string> validationErrors)
        {
            Contract.RequiresNotNull(linkCriteria, nameof(linkCriteria));
            Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));

            // The type tests are tried in order and the first match returns, so each criteria
            // object is checked by exactly one method.
            if (linkCriteria is SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsEqual columnsEqual)
            {
                this.ValidateColumnsEqual(columnsEqual, relationshipName, catalogProvider, validationErrors);
                return;
            }

            if (linkCriteria is SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValue columnValue)
            {
                this.ValidateColumnValue(columnValue, relationshipName, catalogProvider, validationErrors);
                return;
            }

            if (linkCriteria is SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns betweenColumns)
            {
                this.ValidateBetweenColumns(betweenColumns, relationshipName, catalogProvider, validationErrors);
                return;
            }

            if (linkCriteria is SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNull isNull)
            {
                this.ValidateIsNull(isNull, relationshipName, catalogProvider, validationErrors);
                return;
            }

            if (linkCriteria is SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsBlank isBlank)
            {
                this.ValidateIsBlank(isBlank, relationshipName, catalogProvider, validationErrors);
                return;
            }

            // Any other criteria subtype throws NotImplementedException, so a new criteria type
            // needs its own branch above.
            throw new NotImplementedException("Unknown link criteria: " + linkCriteria.GetType()?.ToString());
        }

        private void ValidateColumnsEqual(SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsEqual columnsEqual, string relationshipName, CatalogProvider catalogProvider, List<string> validationErrors)
        {
            // The provider's errorText is discarded; each message is built from the criteria's own
            // table and column names.
            string errorText;

            // The two sides are checked independently, so a criteria with both columns missing
            // yields two messages. For example, a missing left column X on table T in relationship
            // R gives "The LeftColumn on the ColumnsEqual criteria in relationship 'R' does not
            // exist. Attempted table: 'T', column: 'X'."
            if (!catalogProvider.ValidateColumnExists(columnsEqual.LeftTableName, columnsEqual.LeftColumn, out errorText))
            {
                validationErrors.Add($"The LeftColumn on the {columnsEqual.GetType().Name} criteria in relationship '{relationshipName}' does not exist. Attempted table: '{columnsEqual.LeftTableName}', column: '{columnsEqual.LeftColumn}'.");
            }

            if (!catalogProvider.ValidateColumnExists(columnsEqual.RightTableName, columnsEqual.RightColumn, out errorText))
            {
                validationErrors.Add($"The RightColumn on the {columnsEqual.GetType().Name} criteria in relationship '{relationshipName}' does not exist. Attempted table: '{columnsEqual.RightTableName}', column: '{columnsEqual.RightColumn}'.");
            }
        }

        private void ValidateColumnValue(SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValue columnValue, string relationshipName, CatalogProvider catalogProvider, List<string> validationErrors)
        {
            string errorText;

            if (!catalogProvider.ValidateColumnExists(columnValue.TableName, columnValue.Column, out errorText))
            {
                validationErrors.Add($"The Column on the {columnValue.GetType().Name} criteria in relationship '{relationshipName}' does not exist. Attempted table: '{columnValue.TableName}', column: '{columnValue.Column}'.");
            }
        }

        /// <summary>
        /// The value column is looked up in TableName, but both range columns are looked up in
        /// RangeTableName, so the start and end columns must be in the same table.
        /// </summary>
        private void ValidateBetweenColumns(SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns betweenColumns, string relationshipName, CatalogProvider catalogProvider, List<string> validationErrors)
        {
            string errorText;

            if (!catalogProvider.ValidateColumnExists(betweenColumns.TableName, betweenColumns.Column, out errorText))
            {
                // Unlike the other methods, these messages use the fixed text "BetweenColumns"
                // rather than the runtime type name.
                validationErrors.Add($"The Column on the BetweenColumns criteria in relationship '{relationshipName}' does not exist. Attempted table: '{betweenColumns.TableName}', column: '{betweenColumns.Column}'.");
            }

            if (!catalogProvider.ValidateColumnExists(betweenColumns.RangeTableName, betweenColumns.RangeStartColumn, out errorText))
            {
                validationErrors.Add($"The RangeStartColumn on the BetweenColumns criteria in relationship '{relationshipName}' does not exist. Attempted table: '{betweenColumns.RangeTableName}', column: '{betweenColumns.RangeStartColumn}'.");
            }

            if (!catalogProvider.ValidateColumnExists(betweenColumns.RangeTableName, betweenColumns.RangeEndColumn, out errorText))
            {
                validationErrors.Add($"The RangeEndColumn on the BetweenColumns criteria in relationship '{relationshipName}' does not exist. Attempted table: '{betweenColumns.RangeTableName}', column: '{betweenColumns.RangeEndColumn}'.");
            }
        }

        /// <summary>
        /// This method and ValidateIsBlank read ColumnName rather than Column, and add one message
        /// when the pair is not found.
        /// </summary>
        private void ValidateIsNull(SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNull isNull, string relationshipName, CatalogProvider catalogProvider, List<string> validationErrors)
        {
            string errorText;

            if (!catalogProvider.ValidateColumnExists(isNull.TableName, isNull.ColumnName, out errorText))
            {
                validationErrors.Add($"The Column on the {isNull.GetType().Name} criteria in relationship '{relationshipName}' does not exist. Attempted table: '{isNull.TableName}', column: '{isNull.ColumnName}'.");
            }
        }

        private void ValidateIsBlank(SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsBlank isBlank, string relationshipName, CatalogProvider catalogProvider, List<string> validationErrors)
        {
            string errorText;

            if (!catalogProvider.ValidateColumnExists(isBlank.TableName, isBlank.ColumnName, out errorText))
            {
                validationErrors.Add($"The Column on the {isBlank.GetType().Name} criteria in relationship '{relationshipName}' does not exist. Attempted table: '{isBlank.TableName}', column: '{isBlank.ColumnName}'.");
            }
        }
    }
}
