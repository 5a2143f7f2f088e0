/*
 * Password entry control with a password box and a confirmation box that together feed the
 * IPPassword dependency property and report validity through PasswordValid. Values set on
 * IPPassword from outside are copied into both boxes by SetupControl through the coerce and change
 * callbacks. In the other direction, ValidatePassword checks the typed text and commits it to
 * IPPassword only when both boxes match and the checked box passes the pattern, while
 * ChangePassword commits whenever the boxes match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace PeopleCounterSetupTool.UserControlsPort
{
    /// <summary>
    /// Interaction logic for PasswordControl.xaml
    /// </summary>
    public partial class PasswordControl : UserControl
    {
        public PasswordControl()
        {
            InitializeComponent();
        }

        public string IPPassword
        {
            get { return (string)GetValue(DP); }
            set { SetValue(DP, value); }
        }

        public bool PasswordValid
        {
            get { return (bool)GetValue(PasswordValidDP); }
            set { SetValue(PasswordValidDP, value); }
        }



        /// <summary>
        /// Runs before the value is stored; it copies non-null values into the boxes and returns
        /// the value unchanged, so coercion never alters it.
        /// </summary>
        private static object CoerceCallback(DependencyObject d, object baseValue)
        {
            PasswordControl ipsl = d as PasswordControl;

            if ((ipsl != null)&& (baseValue != null))
            {
                ipsl.SetupControl((string)baseValue);
            }

            return baseValue;
        }

        private static void DPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordControl ip= (d as PasswordControl);

            if (ip != null)
            {
               ip.SetupControl((string)e.NewValue);               
            }
        }

        /// <summary>
        /// Assigns a box only when its text differs, so a value that came from the boxes themselves
        /// is not written back.
        /// </summary>
        void SetupControl(string password)
        {
            if (password != txtPassword.Password)
            {
                txtPassword.Password = password;
            }

            if (password != txtPasswordConfirm.Password)
            {
                txtPasswordConfirm.Password = password;
            }
        }   
        /// <summary>
        /// Commits the first box to IPPassword and returns true when both boxes hold the same text,
        /// with no pattern check; otherwise leaves IPPassword as it was and returns false.
        /// </summary>
        public bool ChangePassword()
        {
            if (txtPassword.Password == txtPasswordConfirm.Password)
            {
                IPPassword = txtPassword.Password;
                return true;                
            }
            return false;
        }


        private void ValidatePassword(object sender, RoutedEventArgs e)
        {
            string TextToValidate = (sender as PasswordBox).Password;
            bool IndividualPasswordGood = false;
            // Accepts 1 to 10 ASCII letters or digits; an empty box fails, as do 11 characters or
            // any symbol.
            if (Regex.IsMatch(TextToValidate, "^([a-zA-Z0-9]{1,10}?)$"))
            {
                (sender as PasswordBox).Background = new SolidColorBrush(Colors.White); ;
                IndividualPasswordGood = true;

            }
            else
            {
                (sender as PasswordBox).Background = new SolidColorBrush(Colors.Red);
                PasswordValid = false;
                IndividualPasswordGood = false;

            }

            // Only the box that raised the event is tested against the pattern; for example,
            // typing "abc" with an empty confirm box turns that box white above, then both red
            // here because the texts differ.
            if (txtPassword.Password == txtPasswordConfirm.Password)
            {
                if (IndividualPasswordGood)
                {


                    txtPassword.Background = new SolidColorBrush(Colors.White);
                    txtPasswordConfirm.Background = new SolidColorBrush(Colors.White);
                    IPPassword = txtPassword.Password;
                    PasswordValid = true;

                    return;
                }
            }

            txtPassword.Background = new SolidColorBrush(Colors.Red);
            txtPasswordConfirm.Background = new SolidColorBrush(Colors.Red);
            PasswordValid = false;
        }

        public static readonly DependencyProperty DP = DependencyProperty.Register("IPPassword", typeof(string), typeof(PasswordControl),
            new PropertyMetadata("",
                new PropertyChangedCallback(DPChanged),
                new CoerceValueCallback(CoerceCallback)));

        /// <summary>
        /// Registered without metadata, so PasswordValid starts as false until ValidatePassword
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty PasswordValidDP = DependencyProperty.Register("PasswordValid", typeof(bool), typeof(PasswordControl), null);
    }
}
