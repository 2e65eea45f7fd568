/*
 * For one customer setting, rewrites the leading model tag of a device's name to another product
 * label, changing dev in place. Every other setting leaves the name unchanged.
 */
namespace PrivaLor.Service
{
    public class ServiceDevice
    {
        //设备名称转换
        public void DealDeviceName(Model.DEV_INFO dev)
        {
            switch (Config.CustomerName)
            {
                case "":
                    return;
                case "Priritro":
                    //3.5屏的PP设备名称显示小门口机，改需求为ONEX PP
                    if (dev.Name.StartsWith("小门口机"))
                    {
                        dev.Name = dev.Name.Replace("小门口机", "ONEX PP ");
                        return;
                    }
                    // The checks run in order and at most one rewrite applies; a name matching
                    // none is kept as is.
                    if (dev.Name.StartsWith("OS "))
                    {
                        // string.Replace swaps every occurrence of the tag, not only the prefix,
                        // so a name containing it twice has both occurrences replaced.
                        dev.Name = dev.Name.Replace("OS ", "ONEX P ");
                    }
                    else if (dev.Name.StartsWith("GU "))
                    {
                        dev.Name = dev.Name.Replace("GU ", "ONEX GU ");
                    }
                    else if (dev.Name.StartsWith("IS "))
                    {
                        dev.Name = dev.Name.Replace("IS ", "ONEX M ");
                    }
                    else if (dev.Name.StartsWith("(H-LC02-H485)"))
                    {
                        dev.Name = dev.Name.Replace("(H-LC02-H485)", "ONEX LC ");
                    }
                    return;
            }
        }
    }
}
