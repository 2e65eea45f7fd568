/*
 * A bindable holder for one user entry: ID, address, two names, an avatar, card numbers and a
 * password. Most setters raise PropertyChanged. Unit, Floor, House, ImagePath and LogicAddress are
 * plain auto-properties and raise nothing. The card numbers are kept both as a comma-separated
 * string and as a list, and each setter rebuilds the other form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrivaLor.Model
{
    /// <summary>
    /// IP 用户信息对象
    /// </summary>
    public class UserInfo : INotifyPropertyChanged
    {

        string id = null;
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ID"));
            }
        }

        public string Unit { get; set; }

        public string Floor { get; set; }

        public string House { get; set; }



        string physicalAddress = null;
        public string PhysicalAddress
        {
            get
            {
                return physicalAddress;
            }
            set
            {
                physicalAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PhysicalAddress"));
            }
        }

        string userName1 = null;
        public string UserName1
        {
            get
            {
                return userName1;
            }
            set
            {
                userName1 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserName1"));
            }
        }

        /// <summary>
        /// This is a public field, so writing it directly skips the AvatarImage notification.
        /// </summary>
        public ImageSource avatarImage = null;
        public ImageSource AvatarImage
        {
            get
            {
                return avatarImage;
            }
            set
            {
                avatarImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AvatarImage"));
            }
        }

        string userName2 = null;
        public string UserName2
        {
            get
            {
                return userName2;
            }
            set
            {
                userName2 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserName2"));
            }
        }

        /// <summary>
        /// The CardNumStr and CardNumList setters keep these two in step. Editing the list in place
        /// does not update the string.
        /// </summary>
        string cardNumStr = string.Empty;
        List<string> cardNumList = new List<string>();
        public string ImagePath { get; set; }
        //存储逻辑地址用于重新排序，参考界面的排序设置
        public string LogicAddress { get; set; }
        /// <summary>
        /// 卡号字符串，用逗号分割
        /// </summary>
        public string CardNumStr
        {
            set
            {
                cardNumStr = value;
                // Empty pieces are dropped, so "A,,B," becomes ["A","B"] while CardNumStr keeps
                // the original text. A null value throws at Split.
                cardNumList = cardNumStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                OnPropertyChanged(new PropertyChangedEventArgs("CardNumStr"));
            }
            get { return cardNumStr; }
        }
        /// <summary>
        /// 卡号列表
        /// </summary>
        public List<string> CardNumList
        {
            set
            {
                cardNumList = value;
                // Only CardNumStr is announced, not CardNumList. The list is stored as given, and
                // a null list throws inside string.Join.
                cardNumStr = string.Join(",", cardNumList);
                OnPropertyChanged(new PropertyChangedEventArgs("CardNumStr"));
            }
            get { return cardNumList; }
        }

        Visibility isPassword = Visibility.Hidden;
        public Visibility IsPassword
        {
            get => isPassword; set
            {
                isPassword = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsPassword"));
            }
        }


        string userPwd = null;
        public string UserPwd
        {
            get
            {
                return userPwd;
            }
            set
            {
                userPwd = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserPwd"));
            }
        }
        #region  INotifyPropertyChanged 数据更新通知
        // 声明属性发生改变时执行的委托对象
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 委托当在model中属性值发生了变化 传发生变化的属性给 PropertyChangedEventArgs 类型的e
        /// </summary>
        /// <param name="e">需要做出更改的属性</param>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)//判断用户是否登记属性改变时执行的委托
            {
                //若有注册，则说明该属性已发生改变，利用注册的委托给用户返回改变的数据。
                PropertyChanged(this, e);
            }
        }
        #endregion
    }
}
