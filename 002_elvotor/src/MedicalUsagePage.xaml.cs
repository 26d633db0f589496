/*
 * Menu page whose two tapped cells each push a new list page, conditions or symptoms, onto the
 * current navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalUsagePage : ContentPage
    {
        public MedicalUsagePage()
        {
           
            InitializeComponent();
        }

        async void ConditionsViewCellTapped(object sender, EventArgs e)
        {

            ConditionListPage page = new ConditionListPage();
            // A fresh page is built on every tap, so each push starts with new state.
            await Navigation.PushAsync(page);

        }

        async void SymptomsViewCellTapped(object sender, EventArgs e)
        {

            SymptomListPage page = new SymptomListPage();
            await Navigation.PushAsync(page);

        }
    }
}
