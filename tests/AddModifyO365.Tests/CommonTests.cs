using AddModifyO365;
using Xunit;

namespace AddModifyO365.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// SaveConfiguration stores the secret key and SQL passwords through EncryptString, and
        /// edit mode shows them again through DecryptString.
        /// </summary>
        [Fact]
        public void StoredSecretIsHiddenAndComesBack()
        {
            string strSecret = "Xy7~q.Secret_Value-ü";

            string strStored = Common.EncryptString(strSecret);

            Assert.DoesNotContain(strSecret, strStored);
            Assert.Equal(strSecret, Common.DecryptString(strStored));
        }
    }
}
