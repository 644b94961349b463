/*
 * Checks that NSearchCommon turns search operator names into SQL comparison text and privilege
 * names into stored numbers, accepting lower-case input as well as upper-case.
 */
using Welbeza;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The search operator and privilege names the query builder maps to SQL.</summary>
    public class SearchRulesTests
    {
        /// <summary>
        /// Each expected comparison keeps a leading space, except BETWEEN for INRANGE; DATEMACRO
        /// maps to null.
        /// </summary>
        [Theory]
        [InlineData("EQUALTO", " =")]
        [InlineData("notequalto", " <>")]
        [InlineData("GREATERTHAN", " >")]
        [InlineData("LESSTHANEQUALTO", " <=")]
        [InlineData("STARTSWITH", " LIKE")]
        [InlineData("NOTLIKE", " NOT LIKE")]
        [InlineData("NOTIN", " NOT IN")]
        [InlineData("INRANGE", "BETWEEN")]
        [InlineData("IS NOT", " IS NOT")]
        [InlineData("DATEMACRO", null)]
        public void SearchOperatorsMapToTheirSqlComparison(string Name, string Expected)
        {
            Assert.Equal(Expected, NSearchCommon.GetSearchOperatorValue(Name));
        }

        /// <summary>
        /// A null privilege name gives -1 rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("READ", 2)]
        [InlineData("write", 3)]
        [InlineData("DENY", 5)]
        [InlineData(null, -1)]
        public void PrivilegeNamesMapToTheStoredValues(string Name, int Expected)
        {
            Assert.Equal(Expected, NSearchCommon.GetPrivilegeValueFromName(Name));
        }
    }
}
