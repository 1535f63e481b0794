/*
 * Loads the certificate validation policy from an XML file beside the running assembly and keeps
 * it in one shared instance. getInstance creates that instance on first use, and
 * getValidationPolicy reads the file again only after reset has cleared the cached policy.
 */
using System.IO;

using tr.gov.tubitak.uekae.esya.api.certificate.validation.policy;

public class clsCertValidationPolicyManager
{
    public string Path;

    private static clsCertValidationPolicyManager instance;
    private ValidationPolicy validationPolicy = null;

    private clsCertValidationPolicyManager()
    {
        init();
    }

    public static clsCertValidationPolicyManager getInstance()
    {
        if (instance == null)
        {
            instance = new clsCertValidationPolicyManager();
        }

        return instance;
    }

    public ValidationPolicy getValidationPolicy()
    {
        init();
        return validationPolicy;
    }

    public void reset()
    {
        validationPolicy = null;
    }

    private void init()
    {
        if (validationPolicy == null)
        {
            // The file is looked up under xml\config next to the assembly, not in the working
            // directory.
            string policyPath = System.IO.Path.GetDirectoryName(GetType().Assembly.Location) + @"\xml\config\certval-policy.xml";
            validationPolicy = PolicyReader.readValidationPolicy(policyPath);
        }
    }
}
